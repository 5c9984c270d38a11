// Stand-in for the Helpshift namespace, imported by a game file that uses nothing of it (not the real Helpshift code).
namespace Helpshift
{
}

// Stand-in for the Firebase.Database namespace, imported by a game file that uses nothing of it (not the real Firebase code).
namespace Firebase.Database
{
}

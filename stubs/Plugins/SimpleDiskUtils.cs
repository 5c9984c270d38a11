// Stand-in for the SimpleDiskUtils plugin (SimpleDiskUtils; not the real plugin code): reports the free space of this machine's disk.
using System;
using System.IO;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        // Free megabytes on the disk of the working folder.
        public static int CheckAvailableSpace(bool isExternalStorage = true)
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Environment.CurrentDirectory));
            return (int)Math.Min(int.MaxValue, drive.AvailableFreeSpace / (1024 * 1024));
        }
    }
}

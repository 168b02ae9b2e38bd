// Stand-in for B83.Win32's UnityDragAndDropHook, Windows' file-drop hook: while it is installed, the
// start's call to Drop delivers a drop of files at a point.
using System.Collections.Generic;

namespace B83.Win32
{
    public struct POINT
    {
        public int x;
        public int y;

        public POINT(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public delegate void DroppedFilesEvent(List<string> aPathNames, POINT aDropPoint);

    public static class UnityDragAndDropHook
    {
        static bool installed;

        public static event DroppedFilesEvent OnDroppedFiles;

        public static void InstallHook()
        {
            // Here only a flag; B83's hook installs a Windows message hook.
            installed = true;
        }

        public static void UninstallHook()
        {
            installed = false;
        }

        public static bool Drop(List<string> files, POINT point)
        {
            if (installed)
            {
                OnDroppedFiles?.Invoke(files, point);
            }
            return installed;
        }
    }
}

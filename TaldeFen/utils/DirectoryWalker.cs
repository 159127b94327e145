/*
 * Walks a directory tree depth-first and reports files and subdirectories to optional callbacks
 * together with their depth. A directory's files are reported first. Each subdirectory is then
 * reported at the parent's level, just before its own contents are walked at level + 1.
 */
using System.Linq;

namespace TaldeFen.utils
{
    class DirectoryWalker
    {
        public delegate void ProcessDirCallback(System.IO.DirectoryInfo dir, int level);
        public delegate void ProcessFileCallback(System.IO.FileInfo file, int level);
                                                            
        private ProcessDirCallback dirCallback = null;
        private ProcessFileCallback fileCallback = null;

        public DirectoryWalker(ProcessDirCallback dirCallback, ProcessFileCallback fileCallback)
        {
            this.dirCallback = dirCallback;
            this.fileCallback = fileCallback;
        }
        
        public void Walk(string rootDir)
        {
            // The root directory is never passed to the directory callback. Its files are reported
            // at level 0.
            DoWalk(new System.IO.DirectoryInfo(rootDir), 0);
        }

        void DoWalk(System.IO.DirectoryInfo dir, int level)
        {
            // When no file callback is given, the filter drops every file, but GetFiles still
            // runs.
            foreach (var f in dir.GetFiles().Where(f => fileCallback != null))
                fileCallback(f, level);

            foreach (var d in dir.GetDirectories())
            {
                if (dirCallback != null)
                    dirCallback(d, level);
                // The recursion follows every subdirectory, whether or not a directory callback
                // exists.
                DoWalk(d, level + 1);
            }
        }
       

    }
}

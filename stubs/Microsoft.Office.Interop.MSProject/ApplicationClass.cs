// Stand-in for Microsoft Project's automation interface: Microsoft Project, a host program
// driven through COM, can't run here. It keeps each open project as a Project XML document, and
// its own .mpp file is that document.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.MSProject
{
    public enum PjMergeType { pjDoNotMerge }
    public enum PjPoolOpen { pjPoolReadOnly }
    public enum PjFileFormat { pjMPP }
    public enum PjSaveType { pjDoNotSave }
    public enum PjField { pjTaskName, pjTaskResourceNames }

    /// <summary>
    /// The application: a list of open projects, the last one opened being the active one. Once
    /// it has quit, it opens nothing more, as the real application's process has ended.
    /// </summary>
    public class ApplicationClass
    {
        private List<Project> _projects = new List<Project>();
        private bool _quit;

        public bool Visible { get; set; }

        public IEnumerable<Project> Projects
        {
            get { return _projects.ToArray(); }
        }

        public Project ActiveProject
        {
            get { return _projects.Count == 0 ? null : _projects[_projects.Count - 1]; }
        }

        public bool FileNew(params object[] options)
        {
            if (_quit) throw new InvalidOperationException("The application has quit.");
            _projects.Add(new Project(null));
            return true;
        }

        public bool FileOpen(object name, params object[] options)
        {
            if (_quit) throw new InvalidOperationException("The application has quit.");
            _projects.Add(new Project(name.ToString()));
            return true;
        }

        /// <summary>
        /// Writes the active project to the path given, whatever format is asked for.
        /// </summary>
        public bool FileSaveAs(object name, params object[] options)
        {
            ActiveProject.Document.Save(name.ToString());
            return true;
        }

        public bool FileClose(object save, object noAuto)
        {
            return DocClose();
        }

        public bool DocClose()
        {
            if (_projects.Count > 0) _projects.RemoveAt(_projects.Count - 1);
            return true;
        }

        public void Quit(object save)
        {
            _projects.Clear();
            _quit = true;
        }
    }
}

// Stand-in for Microsoft Project's automation interface: Microsoft Project, a host program
// driven through COM, can't run here. A project, its tasks and their fields read and write the
// elements of a Project XML document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Office.Interop.MSProject
{
    public class Project
    {
        internal const string Ns = "http://schemas.microsoft.com/project";
        internal XmlDocument Document = new XmlDocument();
        public Tasks Tasks;

        /// <summary>
        /// Loads the file at path, or starts a blank project when path is null.
        /// </summary>
        internal Project(string path)
        {
            Document.XmlResolver = null;
            if (path == null) Document.LoadXml("<Project xmlns=\"" + Ns + "\"><Tasks/></Project>");
            else Document.Load(path);
            Tasks = new Tasks(this);
        }

        internal static string Text(XmlElement element, string name)
        {
            XmlElement child = element[name, Ns];
            return child == null ? null : child.InnerText;
        }

        internal static void SetText(XmlElement element, string name, string value)
        {
            XmlElement child = element[name, Ns];
            if (child == null) child = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name, Ns));
            child.InnerText = value;
        }

        /// <summary>
        /// The items of a top-level collection such as Tasks/Task, created empty when missing.
        /// </summary>
        internal XmlElement Collection(string name)
        {
            XmlElement root = Document.DocumentElement;
            XmlElement collection = root[name, Ns];
            if (collection == null) collection = (XmlElement)root.AppendChild(Document.CreateElement(name, Ns));
            return collection;
        }

        internal List<XmlElement> Items(string collection)
        {
            List<XmlElement> items = new List<XmlElement>();
            foreach (XmlNode node in Collection(collection).ChildNodes)
            {
                if (node is XmlElement) items.Add((XmlElement)node);
            }
            return items;
        }

        internal XmlElement Find(string collection, string field, string value)
        {
            foreach (XmlElement item in Items(collection))
            {
                if (Text(item, field) == value) return item;
            }
            return null;
        }

        /// <summary>
        /// Appends an item with the next free UID of its collection.
        /// </summary>
        internal XmlElement NewItem(string collection, string name)
        {
            int uid = 0;
            foreach (XmlElement item in Items(collection))
            {
                uid = Math.Max(uid, Convert.ToInt32(Text(item, "UID")));
            }
            XmlElement element = Document.CreateElement(name, Ns);
            SetText(element, "UID", (uid + 1).ToString());
            return (XmlElement)Collection(collection).AppendChild(element);
        }

        /// <summary>
        /// Numbers the tasks as Project does: ID by row, OutlineNumber and WBS by OutlineLevel.
        /// </summary>
        internal void Renumber()
        {
            List<int> levels = new List<int>();
            int id = 1;
            foreach (Task task in Tasks)
            {
                int level = Math.Max(1, task.OutlineLevel);
                while (levels.Count > level) levels.RemoveAt(levels.Count - 1);
                while (levels.Count < level) levels.Add(0);
                levels[level - 1]++;
                string outlineNumber = string.Join(".", levels);
                SetText(task.Element, "ID", (id++).ToString());
                SetText(task.Element, "OutlineNumber", outlineNumber);
                SetText(task.Element, "WBS", outlineNumber);
            }
        }
    }

    public class Tasks : IEnumerable
    {
        private Project _project;

        internal Tasks(Project project)
        {
            _project = project;
        }

        /// <summary>
        /// Each item here is a Task; Project's own collection gives null for a blank row.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            ArrayList tasks = new ArrayList();
            foreach (XmlElement element in _project.Items("Tasks"))
            {
                tasks.Add(new Task(_project, element));
            }
            return tasks.GetEnumerator();
        }

        /// <summary>
        /// Inserts a task at the 1-based position before, at the outline level of the task above.
        /// </summary>
        public Task Add(object name, object before)
        {
            List<XmlElement> items = _project.Items("Tasks");
            int index = Math.Min(Convert.ToInt32(before) - 1, items.Count);
            XmlElement element = _project.NewItem("Tasks", "Task");
            if (index < items.Count) element.ParentNode.InsertBefore(element, items[index]);
            Task task = new Task(_project, element);
            task.Name = name.ToString();
            task.OutlineLevel = index == 0 ? 1 : new Task(_project, items[index - 1]).OutlineLevel;
            return task;
        }
    }

    public class Task
    {
        private Project _project;
        internal XmlElement Element;

        internal Task(Project project, XmlElement element)
        {
            _project = project;
            Element = element;
        }

        private string UID
        {
            get { return Project.Text(Element, "UID"); }
        }

        public int ID
        {
            get { return Convert.ToInt32(Project.Text(Element, "ID")); }
        }

        public string Name
        {
            get { return Project.Text(Element, "Name"); }
            set { Project.SetText(Element, "Name", value); }
        }

        public object Priority
        {
            get { return Project.Text(Element, "Priority") ?? ""; }
        }

        public object Start
        {
            get { return GetDate("Start"); }
            set { SetDate("Start", value); }
        }

        public object Finish
        {
            get { return GetDate("Finish"); }
            set { SetDate("Finish", value); }
        }

        public object ActualFinish
        {
            // An unset actual finish gives an empty string in this stub, while Project gives the
            // text NA.
            get { return GetDate("ActualFinish") ?? ""; }
        }

        public object PercentComplete
        {
            get { return Project.Text(Element, "PercentComplete") ?? "0"; }
        }

        public string WBS
        {
            get { return Project.Text(Element, "WBS") ?? Project.Text(Element, "OutlineNumber"); }
        }

        public int OutlineLevel
        {
            get { return Convert.ToInt32(Project.Text(Element, "OutlineLevel")); }
            set
            {
                Project.SetText(Element, "OutlineLevel", value.ToString());
                _project.Renumber();
            }
        }

        public string Notes
        {
            get { return Project.Text(Element, "Notes") ?? ""; }
            set { Project.SetText(Element, "Notes", value); }
        }

        /// <summary>
        /// The names of the resources assigned to the task, joined by commas.
        /// </summary>
        public string ResourceNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (XmlElement assignment in _project.Items("Assignments"))
                {
                    if (Project.Text(assignment, "TaskUID") != UID) continue;
                    XmlElement resource = _project.Find("Resources", "UID", Project.Text(assignment, "ResourceUID"));
                    if (resource != null) names.Add(Project.Text(resource, "Name"));
                }
                return string.Join(",", names);
            }
        }

        public IEnumerable PredecessorTasks
        {
            get
            {
                ArrayList tasks = new ArrayList();
                foreach (XmlElement link in Element.GetElementsByTagName("PredecessorLink", Project.Ns))
                {
                    XmlElement task = _project.Find("Tasks", "UID", Project.Text(link, "PredecessorUID"));
                    if (task != null) tasks.Add(new Task(_project, task));
                }
                return tasks;
            }
        }

        public void SetField(PjField field, string value)
        {
            if (field == PjField.pjTaskName)
            {
                Name = value;
                return;
            }
            // Resource names: the task's assignments are replaced by one for each name, and a
            // name that no resource holds yet becomes a new resource.
            foreach (XmlElement assignment in _project.Items("Assignments"))
            {
                if (Project.Text(assignment, "TaskUID") == UID) assignment.ParentNode.RemoveChild(assignment);
            }
            foreach (string name in value.Split(','))
            {
                if (name.Trim() == "") continue;
                XmlElement resource = _project.Find("Resources", "Name", name.Trim());
                if (resource == null)
                {
                    resource = _project.NewItem("Resources", "Resource");
                    Project.SetText(resource, "Name", name.Trim());
                }
                XmlElement newAssignment = _project.NewItem("Assignments", "Assignment");
                Project.SetText(newAssignment, "TaskUID", UID);
                Project.SetText(newAssignment, "ResourceUID", Project.Text(resource, "UID"));
                Project.SetText(newAssignment, "Units", "1");
            }
        }

        private object GetDate(string name)
        {
            string text = Project.Text(Element, name);
            if (string.IsNullOrEmpty(text)) return null;
            return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Unspecified);
        }

        private void SetDate(string name, object value)
        {
            Project.SetText(Element, name, Convert.ToDateTime(value).ToString("yyyy-MM-ddTHH:mm:ss"));
        }
    }
}

/*
 * Drives Microsoft Project through COM automation to read tasks from .mpp files, write a small
 * sample project, and convert files between MPP and XML. MppHandle holds one hidden application,
 * and MppOpen must run before any file work on it. SaveFile and ReadMPP end with Close, as do the
 * failure paths of the methods that call MppOpen. Close quits the application and resets the
 * state, so the next MppOpen starts a new one. ConvertMPPtoXML instead starts and cleans up an
 * application of its own and leaves the held one untouched. ReadMPP copies each task into a Wbs
 * object, which holds every value as text.
 */
namespace MeltaZa.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Interop.MSProject;
    using System.IO;

    /// <summary>
    /// Wraps one hidden MS Project automation instance created at construction, and again by
    /// MppOpen after Close quit it; MppOpen, Close and Dispose move it through the Closed and
    /// Opened states.
    /// </summary>
    internal class MppHandle
    {
        /// <summary>
        /// Only Close sets this back to null; Dispose releases the object but leaves the field set.
        /// </summary>
        private ApplicationClass _mppApp = null;
        /// <summary>
        /// Starts as Closed even though the constructor already creates the application, so the
        /// first MppOpen only adds a blank project to it.
        /// </summary>
        private MppApplicationState _mppAppState = MppApplicationState.Closed;

        /// <summary>
        /// Mpp的应用程序状态
        /// </summary>
        public MppApplicationState MppAppState
        {
            get { return _mppAppState; }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public MppHandle()
        {
            _mppApp = new ApplicationClass();
            _mppApp.Visible = false;
        }

        /// <summary>
        /// 打开Mpp
        /// </summary>
        public void MppOpen()
        {
            // A new blank project is created only while the state is Closed, so calling this twice
            // without Close keeps the first project active. After Close, a new application is
            // started, since Close quit the previous one.
            if (_mppAppState == MppApplicationState.Closed)
            {
                if (_mppApp == null)
                {
                    _mppApp = new ApplicationClass();
                    _mppApp.Visible = false;
                }
                _mppApp.FileNew(Type.Missing, Type.Missing, false, false);
                _mppAppState = MppApplicationState.Opened;
            }
        }

        private int DateDiff(DateTime startDate, DateTime endDate)
        {
            int days = 0;
            // The result is startDate minus endDate in whole days, truncated toward zero, so it is
            // negative when startDate is earlier. Example: a start 3 days and 12 hours after the
            // end gives 3.
            TimeSpan ts = startDate.Subtract(endDate);
            days = ts.Days;
            return days;
        }

        /// <summary>
        /// 读取mpp文件
        /// </summary>
        /// <param name="mppFilePath">文件路径</param>
        public System.Collections.Generic.List<MeltaZa.Utils.Wbs> ReadMPP(string mppFilePath)
        {
            List<Wbs> wbss = new List<Wbs>();
            try
            {
                if (!System.IO.File.Exists(mppFilePath))
                {
                    // A missing file returns an empty list before MppOpen, so this call neither
                    // opens nor closes the application.
                    return wbss;
                }

                MppOpen();

                // The file is opened read-only and without merging, beside any project MppOpen
                // created.
                _mppApp.FileOpen(mppFilePath, true, PjMergeType.pjDoNotMerge,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    PjPoolOpen.pjPoolReadOnly, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);

                // Every project open in the application is read, so tasks from all of them end up
                // in one list.
                foreach (Project proj in _mppApp.Projects)
                {
                    foreach (Microsoft.Office.Interop.MSProject.Task t in proj.Tasks)
                    {
                        // Blank task rows come through as null.
                        if (t == null) continue;
                        Wbs wbs = new Wbs();
                        string fillString = "";

                        int outlineLevel = t.OutlineLevel;
                        // fillString only indents the console output: two dashes per outline
                        // level, so a level-3 task gets six.
                        for (int i = 0; i < outlineLevel; i++)
                        {
                            fillString += "--";
                        }

                        wbs.TaskId = t.ID.ToString();
                        wbs.TaskName = t.Name;
                        wbs.Priority = t.Priority.ToString();
                        wbs.StartTime = Convert.ToDateTime(t.Start).ToShortDateString();
                        wbs.FinishTime = Convert.ToDateTime(t.Finish).ToShortDateString();
                        wbs.ResourceNames = t.ResourceNames;
                        wbs.WBS = t.WBS;

                        wbs.OutlineLevel = t.OutlineLevel.ToString();
                        wbs.PercentComplete = t.PercentComplete.ToString() + "%";
                        wbs.ActualFinish = t.ActualFinish.ToString();
                        wbs.Notes = t.Notes;

                        // Each predecessor overwrites the one before, so PredecessorTasks keeps
                        // only the last as WBS:Name and stays null for a task without
                        // predecessors.
                        foreach (Task t1 in t.PredecessorTasks)
                        {
                            wbs.PredecessorTasks = t1.WBS + ":" + t1.Name;
                        }

                        // The console lines echo each task's values and do not affect the returned
                        // list.
                        Console.WriteLine("------------------------------------------------------");

                        Console.Out.Write(fillString + "任务ID:" + t.ID);
                        Console.Out.Write(fillString + "任务名称:" + t.Name);
                        Console.Out.Write(fillString + "优先级:" + t.Priority);
                        Console.Out.Write(fillString + "开始时间:" + Convert.ToDateTime(t.Start).ToShortDateString());
                        Console.Out.Write(fillString + "完成时间:" + Convert.ToDateTime(t.Finish).ToShortDateString());
                        Console.Out.Write(fillString + "资源:" + t.ResourceNames);
                        Console.Out.Write(fillString + "WBS号:" + t.WBS);

                        Console.Out.Write(fillString + "完成百分比:" + t.PercentComplete);
                        Console.Out.Write(fillString + "是否完成:" + t.ActualFinish);
                        Console.Out.Write(fillString + "摘要" + t.Notes);

                        Console.Out.Write("前置任务" + t.WBS + ":" + t.Name);
                        Console.WriteLine("------------------------------------------------------");

                        wbss.Add(wbs);
                    }
                }
            }
            catch (Exception e)
            {
                // The partial list is discarded, the application closed and the exception
                // rethrown, so callers never receive a half-read result. Rethrowing with "throw e"
                // resets the stack trace to this method.
                wbss = new List<Wbs>();
                this.Close();
                throw e;
            }

            // Success also closes the application, so a following call on this handle starts a new
            // one through MppOpen.
            this.Close();
            return wbss;
        }

        /// <summary>
        /// 创建测试mpp文件
        /// </summary>
        /// <returns>生成的文件路径</returns>
        public string CreateTestMPP()
        {
            string temp = string.Empty;
            try
            {
                //打开Mpp文件对象
                this.MppOpen();

                // ActiveProject is read after MppOpen so that a project exists to add the tasks
                // to.
                Project myPro = _mppApp.ActiveProject;

                Microsoft.Office.Interop.MSProject.Task t = null;

                // The second argument to Tasks.Add is the position in the task list; giving the
                // next task OutlineLevel 2 indents it under the one before.
                t = myPro.Tasks.Add("Task1", 1);
                t.Start = System.DateTime.Parse("2008-8-1");
                t.Finish = System.DateTime.Parse("2008-8-18");
                t.SetField(PjField.pjTaskName, "Task1");
                t = null;

                t = myPro.Tasks.Add("Task1-1", 2);
                t.Start = System.DateTime.Parse("2008-8-8");
                t.Finish = System.DateTime.Parse("2008-8-28");
                t.OutlineLevel = 2;
                t.SetField(PjField.pjTaskResourceNames, "jack,tom,samuel");
                t = null;

                t = myPro.Tasks.Add("Task2", 3);
                t.Start = System.DateTime.Parse("2008-8-11");
                t.Finish = System.DateTime.Parse("2008-8-18");
                t.SetField(PjField.pjTaskName, "Task2");
                t.Notes += "这是测试摘要....";
                t.OutlineLevel = 1;
                t = null;

                t = myPro.Tasks.Add("Task2-1", 4);
                t.Start = System.DateTime.Parse("2008-8-18");
                t.Finish = System.DateTime.Parse("2008-8-28");
                t.OutlineLevel = 2;
                t.SetField(PjField.pjTaskResourceNames, "samuel");

                // The file name is taken from the current time in 24-hour format, so two calls in
                // the same second write to the same path.
                temp = string.Format(@"c:\{0}.mpp", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
                // SaveFile closes the application after saving, so the success path needs no Close
                // of its own.
                this.SaveFile(temp);
            }
            catch (Exception e)
            {
                // On failure the path is cleared and the application closed before rethrowing, so
                // no path is returned for a file that may be incomplete.
                temp = string.Empty;
                this.Close();
                throw e;
            }
            return temp;
        }

        /// <summary>
        /// xml转换为Mpp
        /// </summary>
        /// <param name="mppFile">Mpp文件路径</param>
        /// <param name="xmlFile">xml文件路径</param>
        /// <returns>Mpp文件路径</returns>
        public string ConvertXMLtoMPP(string mppFile, string xmlFile)
        {
            object isReadOnly = true;

            try
            {
                this.MppOpen();
                // The XML file is opened read-only and saved under mppFile by SaveFile, which also
                // closes the application; mppFile is returned as given.
                _mppApp.FileOpen(xmlFile, isReadOnly, PjMergeType.pjDoNotMerge,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    PjPoolOpen.pjPoolReadOnly, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);

                this.SaveFile(mppFile);
            }
            catch (Exception e)
            {
                this.Close();
                throw e;
            }
            return mppFile;
        }

        /// <summary>
        /// Mpp转换为Xml文件
        /// </summary>
        /// <param name="mppFile">Mpp文件路径</param>
        /// <returns>Xml文件路径</returns>
        public string ConvertMPPtoXML(string mppFile)
        {
            // The XML goes beside the input under a new GUID name, so repeated conversions of one
            // file do not overwrite each other.
            string dir = Path.GetDirectoryName(mppFile) + "\\";
            string xmlFile = dir + Guid.NewGuid().ToString() + ".xml";

            ApplicationClass appClass = null;
            try
            {
                // A separate application is used here, so this conversion neither depends on nor
                // changes the state held in _mppApp.
                appClass = new ApplicationClass();
                appClass.Visible = false;

                appClass.FileOpen(mppFile, true, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    PjPoolOpen.pjPoolReadOnly, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);

                appClass.FileSaveAs(xmlFile, PjFileFormat.pjMPP, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, @"MSProject.XML", Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // If the ApplicationClass constructor threw, there is nothing to close. A failed
                // FileClose, as after a failed FileOpen, must not hide the original error or skip
                // Quit.
                if (appClass != null)
                {
                    try
                    {
                        appClass.FileClose(PjSaveType.pjDoNotSave, false);
                    }
                    catch { }
                    appClass.Quit(PjSaveType.pjDoNotSave);
                }

                try
                {
                    // When appClass is null, ReleaseComObject throws ArgumentNullException, which
                    // the empty catch absorbs.
                    Marshal.ReleaseComObject(appClass);
                }
                catch { }
                finally
                {
                    appClass = null;
                }

                // Collecting and waiting for finalizers lets the released wrappers be finalized
                // now rather than at some later collection.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            return xmlFile;
        }

        /// <summary>
        /// Saves the active project as MPP at the given path, then closes the application, leaving
        /// the handle Closed. MppOpen must have run first, since _mppApp is null after a Close.
        /// </summary>
        public void SaveFile(string OutputFilePath)
        {
            _mppApp.FileSaveAs(OutputFilePath, PjFileFormat.pjMPP, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            this.Close();
        }

        /// <summary>
        /// 关闭文件,退出Mpp应用程序
        /// </summary>
        public void Close()
        {
            // The null check makes a second Close do nothing.
            if (_mppApp != null)
            {
                // Closes the document, quits without saving and releases the application, so
                // MppOpen starts a new one.
                _mppApp.DocClose();
                _mppApp.Quit(PjSaveType.pjDoNotSave);
                ReleaseObj(_mppApp);
                _mppApp = null;
                _mppAppState = MppApplicationState.Closed;
            }
        }

        /// <summary>
        /// Releases the reference without closing the document or quitting, and leaves _mppApp and
        /// the state as they are; after a Close the field is null, and the failure that causes is
        /// absorbed by ReleaseObj.
        /// </summary>
        public void Dispose()
        {
            ReleaseObj(_mppApp);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Exceptions from ReleaseComObject are swallowed. Setting o to null clears only the
        /// parameter, not the caller's field, which is why Close clears _mppApp itself.
        /// </summary>
        private void ReleaseObj(object o)
        {
            try
            {
                Marshal.ReleaseComObject(o);
            }
            catch { }
            finally
            {
                o = null;
            }
        }
    }

    /// <summary>
    /// Carries one task read by ReadMPP with every value as text: dates as short date strings,
    /// percent complete with a trailing percent sign, and predecessors as a single WBS:Name pair.
    /// </summary>
    public class Wbs
    {
        private string taskId;
        private string taskName;
        private string priority;
        private string startTime;
        private string finishTime;
        private string resourceNames;
        private string wbs;
        private string outlineLevel;
        private string percentComplete;
        private string actualFinish;
        private string notes;
        private string predecessorTasks;

        public Wbs() { }

        public string TaskId
        {
            get { return taskId; }
            set { taskId = value; }
        }

        public string TaskName
        {
            get { return taskName; }
            set { taskName = value; }
        }

        public string Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public string FinishTime
        {
            get { return finishTime; }
            set { finishTime = value; }
        }

        public string ResourceNames
        {
            get { return resourceNames; }
            set { resourceNames = value; }
        }

        public string WBS
        {
            get { return wbs; }
            set { wbs = value; }
        }

        public string OutlineLevel
        {
            get
            {
                return outlineLevel;
            }
            set
            {
                outlineLevel = value;
            }
        }

        public string PercentComplete
        {
            get
            {
                return percentComplete;
            }
            set
            {
                percentComplete = value;
            }
        }

        /// <summary>
        /// Holds the ToString form of the task's ActualFinish as set by ReadMPP, without the short
        /// date formatting used for StartTime and FinishTime.
        /// </summary>
        public string ActualFinish
        {
            get
            {
                return actualFinish;
            }
            set
            {
                actualFinish = value;
            }
        }

        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }

        public string PredecessorTasks
        {
            get
            {
                return predecessorTasks;
            }
            set
            {
                predecessorTasks = value;
            }
        }
    }
}

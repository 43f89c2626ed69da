/*
 * Turns a project hashtable into a Gantt task tree, fills in derived task fields, and serves the
 * tree one page at a time. LoadData stores the project and passes its Tasks list to the inherited
 * tree loader. The SyncTree override then numbers tasks through SyncTaskNodes, copies each
 * predecessor's ID and name into its link, and widens the project's view date range. GetPagedData
 * copies the project fields without Tasks and attaches one page of nodes and the total. It then
 * uses GetLinkTasks to add off-page tasks whose links touch or cross that page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MeltaZa.Utils;

namespace MeltaZa.Data
{
    public class DataGantt:DataTree
    {
        /// <summary>
        /// Holds the project fields plus the full Tasks list. SyncTree reads StartDate and
        /// FinishDate from it as DateTime values and writes ViewStartDate and ViewFinishDate back.
        /// </summary>
        protected Hashtable DataProject;
        public bool AutoCreateProperty = true;//Auto create ID/OutlineLevel/OutlineNumber/ParentTaskUID/Summary
        public bool AutoCreateParentDate = true;//Auto sync date
        /// <summary>
        /// Next ID handed out by SyncTaskNodes. It is reset to 1 on each root call, so IDs follow
        /// depth-first order across the whole tree.
        /// </summary>
        protected int __TaskID = 1;     //Custom sequence
        public DataGantt()
        {
            // Tasks are keyed by UID, point to their parent through ParentTaskUID and keep
            // subtasks under children; the rest of this class reads these same keys.
            IdField = "UID";
            ParentField = "ParentTaskUID";
            NodesField = "children";
        }
        public void LoadData(Hashtable dataProject)
        {
            // Stored before the tree is loaded because SyncTree reads and writes this table.
            this.DataProject = dataProject;
            ArrayList tasks = (ArrayList)dataProject["Tasks"];
            this.LoadTree(tasks);
        }
        /// <summary>
        /// rtn:{project fields,Tasks,total,LinkTasks}
        /// </summary>
        public Hashtable GetPagedData(int pageIndex, int pageSize)
        {
            ArrayList PagedTasks = GetPagedNodes(pageIndex, pageSize);
            
            // Tasks is taken out so the JSON round trip copies only the project fields, then put
            // back so the stored project keeps its full task list. The copy can be changed without
            // touching DataProject.
            object _tasks = DataProject["Tasks"];
            DataProject.Remove("Tasks");
            string _json = JSON.Encode(DataProject);
            Hashtable dataProject = (Hashtable)JSON.Decode(_json);
            DataProject["Tasks"] = _tasks;

            dataProject["Tasks"] = PagedTasks;
            // The total comes from GetCollapsedCount, not from the length of this page.
            dataProject["total"] = GetCollapsedCount();

            dataProject["LinkTasks"] = GetLinkTasks(PagedTasks,GetList());
            return dataProject;
        }
        protected override void SyncTree()
        {
            base.SyncTree();

            ArrayList tasks = this.GetTree();
        
            if (AutoCreateProperty)
            {
                // Root call: parent UID "-1" resets the ID counter, and outline numbers start from
                // an empty prefix.
                this.SyncTaskNodes(tasks, 1, "", "-1");           
            }

            ArrayList list = GetList();
            int i = 0, len =list.Count;
            Hashtable node;
            string uid;
            // sync PredecessorLink data
            for (; i < len; i++)
            {
                node = (Hashtable)list[i];
                uid = Convert.ToString(node[IdField]);

                // Each link gets the display ID and name of its predecessor task. A link whose
                // PredecessorUID matches no node is left as it is.
                ArrayList PredecessorLink = (ArrayList)node["PredecessorLink"];
                if (PredecessorLink != null)
                {
                    int j = 0,jlen=PredecessorLink.Count;
                    for (; j < jlen;j++ )
                    {
                        Hashtable link = (Hashtable)PredecessorLink[j];
                        string pre_uid = Convert.ToString(link["PredecessorUID"]);
                        Hashtable pred_node = GetNode(pre_uid);
                        if (pred_node != null)
                        {
                            link["PredecessorID"] = pred_node["ID"];
                            link["PredecessorName"] = pred_node["Name"];
                        }
                    }
                }
            }


            // The view range starts from the project's own dates and can only grow. A task that
            // finishes after FinishDate pushes ViewFinishDate out to that task's Finish, and
            // nothing here ever narrows the range.
            DateTime curViewStart = (DateTime)DataProject["StartDate"];
            DateTime curViewFinish = (DateTime)DataProject["FinishDate"];
            i = 0; len = list.Count;
            for (; i < len; i++)
            {
                node = (Hashtable)list[i];
                if (node["Start"] != null)
                {
                    DateTime _dt = Convert.ToDateTime(node["Start"]);
                    if (_dt < curViewStart) curViewStart = _dt;
                }
                if (node["Finish"] != null)
                {
                    DateTime _dt = Convert.ToDateTime(node["Finish"]);
                    if (_dt > curViewFinish) curViewFinish = _dt;
                }
               
            }
            DataProject["ViewStartDate"] = curViewStart;
            DataProject["ViewFinishDate"] = curViewFinish;
        }
        /// <summary>
        /// Auto fill data(ID,OutlineLevel,OutlineNumber,ParentTaskUID,Summary)
        /// </summary>
        /// <returns>Date range(Start,Finish)</returns>
        protected Hashtable SyncTaskNodes(ArrayList nodes, int outlineLevel, string outlineNumber, string parentTaskUID)
        {
            // Only the top-level call passes "-1", so the counter restarts once per full pass.
            if (parentTaskUID == "-1")
            {
                __TaskID = 1;
            }
            Hashtable dateRange = new Hashtable();
            for (int i = 0, len = nodes.Count; i < len; i++)
            {
                Hashtable node = nodes[i] as Hashtable;
                // Example: roots A (children B and C) and D get IDs 1, 2, 3, 4 and OutlineNumbers
                // 1, 1.1, 1.2, 2. A and D get OutlineLevel 1, and B and C get OutlineLevel 2.
                node["ID"] = __TaskID++;
                node["OutlineLevel"] = outlineLevel;
                node["OutlineNumber"] = outlineNumber + (i + 1);
                node["ParentTaskUID"] = parentTaskUID;

                ArrayList childNodes = (ArrayList)node[NodesField];
                if (childNodes != null && childNodes.Count > 0)
                {
                    node["Summary"] = 1;
                    // The child call returns the earliest Start and latest Finish among the
                    // children. The node's UID must be non-null, or ToString throws.
                    Hashtable result = SyncTaskNodes(childNodes, outlineLevel + 1, node["OutlineNumber"] + ".", node["UID"].ToString());

                    //同步汇总值
                    if (result["Start"] != null && AutoCreateParentDate) node["Start"] = result["Start"];
                    if (result["Finish"] != null && AutoCreateParentDate) node["Finish"] = result["Finish"];
                }
                else
                {
                    node["Summary"] = 0;
                }


                // The range is taken after the summary update, so a parent contributes its
                // children's span. Start and Finish must already be DateTime here because they are
                // cast, not converted.
                if (node["Start"] != null)
                {
                    if (dateRange["Start"] == null || ((DateTime)dateRange["Start"]).Ticks > ((DateTime)node["Start"]).Ticks)
                        dateRange["Start"] = node["Start"];
                }

                if (node["Finish"] != null)
                {
                    if (dateRange["Finish"] == null || ((DateTime)dateRange["Finish"]).Ticks < ((DateTime)node["Finish"]).Ticks)
                        dateRange["Finish"] = node["Finish"];
                }
            }
            // The table stays empty when no node at this level has dates, and the caller then
            // leaves the parent's dates unchanged.
            return dateRange;
        }
        protected ArrayList GetLinkTasks(ArrayList ViewTasks,ArrayList AllTasks)
        {
            ArrayList OtherTasks = new ArrayList();

            // Both bounds stay -1 for an empty page, and the method then returns an empty list.
            int StartIndex = -1;
            int EndIndex = -1;
            if (ViewTasks.Count > 0)
            {
                // The page bounds come from the _ViewIndex of the first and last page nodes, so
                // the page is expected to be in view order.
                StartIndex = Convert.ToInt32((ViewTasks[0] as Hashtable)["_ViewIndex"]);
                EndIndex = Convert.ToInt32((ViewTasks[ViewTasks.Count - 1] as Hashtable)["_ViewIndex"]);
                
                Hashtable mapTable = new Hashtable();
                int i = 0, len = ViewTasks.Count;
                for (; i < len; i++)
                {
                    Hashtable node = (Hashtable)ViewTasks[i];
                    mapTable[node["UID"].ToString()] = node;
                }


                i = 0; len = AllTasks.Count;
                for (; i < len; i++)
                {
                    Hashtable node = (Hashtable)AllTasks[i];
                    string CurUID = node["UID"].ToString();
	                // Tasks without _ViewIndex are skipped, and so are predecessors without one.
	                if(!node.Contains("_ViewIndex")){
		                continue;
	                }

                    int curViewIndex = Convert.ToInt32(node["_ViewIndex"]);
                    ArrayList links = (ArrayList)node["PredecessorLink"];
                    if (links != null && links.Count > 0)
                    {
                        foreach (Hashtable link in links)
                        {
                            string findUID = link["PredecessorUID"].ToString();
                            Hashtable findNode = GetNode(findUID);
                            if (findNode == null||!findNode.Contains("_ViewIndex"))
                            {
                                continue;
                            }
                            int findViewIndex = Convert.ToInt32(findNode["_ViewIndex"]);
                            // A link is dropped only when both ends lie on the same side of the
                            // page. Example with page indexes 10–19: 15←3 is kept because one end
                            // is on the page, and 25←5 is kept because it crosses the page. 25←22
                            // and 2←5 are dropped.
                            bool IsOffPage =
                                (curViewIndex < StartIndex || curViewIndex > EndIndex) &&
                                (findViewIndex < StartIndex || findViewIndex > EndIndex) &&
                                (curViewIndex < StartIndex && findViewIndex > EndIndex) == false &&
                                (findViewIndex < StartIndex && curViewIndex > EndIndex) == false;
                            if (!IsOffPage)
                            {
                                // Only the end that is not on the page gets added, and each task
                                // at most once, since page tasks are already returned in Tasks.
                                if (mapTable[CurUID] == null)
                                {
                                    if (!OtherTasks.Contains(node))
                                    {
                                        OtherTasks.Add(node);
                                    }
                                }
                                if (mapTable[findUID] == null)
                                {
                                    if (!OtherTasks.Contains(findNode))
                                    {
                                        OtherTasks.Add(findNode);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return OtherTasks;
        }

    }
}

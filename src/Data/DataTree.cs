/*
 * Holds hierarchical rows as Hashtables, keeps them both as a nested tree under a synthetic root
 * and as a flat list, and indexes them by id for parent, child and ancestor lookups. LoadTree or
 * LoadList fills the data, and SyncTree then rebuilds the id index and the per-node _IsLeaf and
 * _Level marks. CreateDataView can narrow the list to a filtered view padded with ancestors, and
 * LoadExpandCollapseConfig sets the expansion rules. GetCollapsedView combines both into the
 * visible rows and caches them until the data, filter or rules change, and GetPagedNodes slices
 * that view and returns detached copies. Flags such as _Expanded and _ViewIndex are written onto
 * the shared node Hashtables themselves.
 */
using System;
using System.Collections;
using System.Web;
using MeltaZa.Utils;

namespace MeltaZa.Data
{
	public class DataTree
	{
	    public string GetRootNodeId() {
	        return RootNodeId;
	    }
	    public Hashtable GetRootNode() {
	        return RootNode;
	    }
		
		/// <summary>
		/// Key names used to read the id, parent id and child list of every node; the constructor
		/// keyed RootNode with the values current at construction, and SyncTree later rewrites only
		/// its id key.
		/// </summary>
		public string IdField = "id";
        public string ParentField = "pid";
        public string NodesField = "children";
		
	    /// <summary>
	    /// Nodes whose parent field equals this id are top level, and GetAncestors stops at the
	    /// node stored under it, so top-level nodes get _Level 0.
	    /// </summary>
	    protected string RootNodeId = "-1";
	    protected Hashtable RootNode = new Hashtable();
	    protected ArrayList TaskList = new ArrayList();
	    /// <summary>
	    /// Null means no filter; GetDataView then returns a copy of TaskList instead.
	    /// </summary>
	    protected ArrayList FilterdData = null;
	    /// <summary>
	    /// Maps id to node Hashtable, RootNode included; it is rebuilt by SyncTree and read by
	    /// every lookup method.
	    /// </summary>
	    protected Hashtable IdNodes = new Hashtable();
	    /// <summary>
	    /// Cache of GetCollapsedView; null forces it to be recomputed on the next call.
	    /// </summary>
	    protected ArrayList CollapsedData = null;
	    /// <summary>
	    /// Defaults used until LoadExpandCollapseConfig runs: every node expanded and no
	    /// exceptions.
	    /// </summary>
	    protected bool ExpandAll = true;
	    protected ArrayList ExpandNodes = new ArrayList();
	    protected ArrayList ExpandLevels = new ArrayList();
	    protected ArrayList CollapseNodes = new ArrayList();
	    protected ArrayList CollapseLevels = new ArrayList();
	
	    /// <summary>
	    /// Field initializers have already run, so the root is keyed with the default field names
	    /// and has an empty child list until a load replaces it.
	    /// </summary>
	    public DataTree() {
	        RootNode = new Hashtable();
	        RootNode[IdField] = RootNodeId;
	        RootNode[ParentField] = "";
	        RootNode[NodesField] = new ArrayList();
	    }
	
	    /// <summary>
	    /// Two passes are needed: the whole list is indexed first, because the level computation
	    /// walks parents through IdNodes.
	    /// </summary>
	    protected virtual void SyncTree() {
	        // Any filter or collapsed view was built from the old nodes, so both are dropped.
	        ClearDataView();
	
	        //设置第一级PID为NULL
	        RootNode[IdField] = RootNodeId;
	        //按照id分类到hashtable中
	        IdNodes = new Hashtable();
	        IdNodes[RootNodeId] = RootNode;
	
	        ArrayList taskList = GetList();
	        for(int i=0,c=taskList.Count; i<c; i++) {
	            Hashtable node = (Hashtable)taskList[i];
	
	            string id = Convert.ToString(node[IdField]);
	            if (!string.IsNullOrEmpty(id)) {
	                // Nodes with an empty id stay out of the index, so they have no parent lookup
	                // and get _Level 0 below.
	                IdNodes[id] = node;
	            }
	        }
	
	        //处理_IsLeaf
	        for(int i=0,c=taskList.Count; i<c; i++) {
	            Hashtable node = (Hashtable)taskList[i];
	
	            ArrayList children = (ArrayList)node[NodesField];
	            if (children != null && children.Count > 0) {
	                // _IsLeaf is only ever set to false; a node with no children or an empty list
	                // loses the key rather than getting true.
	                node["_IsLeaf"] = false;
	            }
	            else {
	                node.Remove("_IsLeaf");
	            }
	
	            string id = Convert.ToString(node[IdField]);
	            if (!string.IsNullOrEmpty(id)) {
	                ArrayList ancestors = GetAncestors(id);    //有性能损失
	                // Ancestors exclude the root, so a node whose parent is the root gets 0, its
	                // child 1, and so on.
	                node["_Level"] = ancestors.Count;
	            }
	            else {
	                node["_Level"] = 0;
	            }
	        }
	    }
	
		//加载树结构的数据树集合
	    public void LoadTree(ArrayList tree) {
	        if (tree == null) tree = new ArrayList();
	
	        RootNode[NodesField] = tree;
	        // The flat TaskList is derived from the tree by Tree.ToList, while the tree list
	        // itself becomes the root's children.
	        TaskList = Tree.ToList(tree, "-1", NodesField, IdField, ParentField);
	
	        SyncTree();
	    }
	
		//加载树结构的列表集合
	    public void LoadList(ArrayList list) {
	        if (list == null) list = new ArrayList();
	
	        // TaskList is a shallow copy, so later changes to the caller's list do not reach it,
	        // but the node Hashtables are shared.
	        TaskList = (ArrayList)list.Clone();
	        ArrayList tree = Tree.ToTree(list, NodesField, IdField, ParentField);   //有性能损失
	        RootNode[NodesField] = tree;
	
	        SyncTree();
	    }
	
	    /// <summary>
	    /// Both getters copy only the list; the node Hashtables inside are the live ones that
	    /// SyncTree and the view methods write flags on.
	    /// </summary>
	    public ArrayList GetTree() {
	        ArrayList tree = (ArrayList)RootNode[NodesField];
	        return (ArrayList)tree.Clone();   //不会关联到类的内部集合
	    }
	
	    public ArrayList GetList() {
	        return (ArrayList)TaskList.Clone();   //不会关联到类的内部集合
	    }
	    
	    public ArrayList GetDataView() {
	        ArrayList taskList = GetList();
	        
	        // The filtered list is returned itself, not a copy, unlike the unfiltered case.
	        if (FilterdData != null) {
	            taskList = FilterdData;
	        }
	        
	        return taskList;
	    }
	    
	    public ArrayList GetCollapsedView() {
	        // The cache is reset by ClearDataView, which runs from SyncTree and CreateDataView,
	        // and by LoadExpandCollapseConfig.
	        if (CollapsedData == null) {
	            ArrayList taskList = GetDataView();
	
	            CollapsedData = doGetCollapsedView(taskList, ExpandAll, ExpandNodes, CollapseNodes, ExpandLevels, CollapseLevels);
	        }
	
	        return CollapsedData;
	    }
	
	    /// <summary>
	    /// Each filter entry needs only an id field and is replaced by the indexed node with that
	    /// id. Duplicates keep their last position: ids [a, b, a] are walked backward as a, b, then
	    /// a skipped, giving [a, b], which the reverse turns into [b, a].
	    /// </summary>
	    public void CreateDataView(ArrayList filterdData) {
	        ClearDataView();
	        
	        if (filterdData != null) {
	            ArrayList uidList = filterdData;
	            
	            Hashtable uidMaps = new Hashtable();
	            ArrayList reversedFilterdData = new ArrayList(); //反转过滤后的数据
	            
	            // Walking backward lets RemoveAt drop entries from the caller's list without
	            // shifting the entries still to be visited; null entries are skipped but left in
	            // place.
	            for(int i = uidList.Count - 1; i >= 0; i--) {
	                Hashtable filter = (Hashtable)uidList[i];
	                if (filter == null) continue;
	
	                string uid = Convert.ToString(filter[IdField]);
	                Hashtable item = (Hashtable)IdNodes[uid];
	
	                //删除无效数据
	                if (item == null) {
	                    uidList.RemoveAt(i); //不会发送到客户端
	                    continue;
	                }
	                
	                //反转数据
	                if (uidMaps[uid] == null) {
	                    // Only presence matters here; the stored value is just a non-null marker.
	                    uidMaps[uid] = reversedFilterdData;
	                    
	                    reversedFilterdData.Add(item);
	                }
	            }
	
	            reversedFilterdData.Reverse();
	            filterdData = reversedFilterdData;
	
	            // Ancestors missing from the filter are inserted so that every row in the view can
	            // be reached from the top level.
	            filterdData = FillFilters(filterdData);
	        }
	
	        // Passing null leaves FilterdData null, which removes the filter.
	        FilterdData = filterdData;
	    }
	    
	    public void ClearDataView() {
	        FilterdData = null;
	        CollapsedData = null;
	    }
	
	    //自动修正pageIndex，防止出现空白页
	    public ArrayList GetPagedNodes(int pageIndex, int pageSize) {
	        // The page count rounds up: 25 rows at size 10 give 3 pages, and pageIndex 5 is pulled
	        // back to 2, returning rows 20 to 24. With no rows, pageIndex becomes -1 and every
	        // index is skipped, giving an empty list; a pageSize of 0 throws
	        // DivideByZeroException.
	        ArrayList viewNodes = GetCollapsedView();
	        
	        //pageIndex = 0 是第一页
	        int totalPages = viewNodes.Count / pageSize;
	        if (totalPages * pageSize < viewNodes.Count ) totalPages++;
	        
	        if (pageIndex > totalPages-1 ) pageIndex = totalPages-1;
	        
	        ArrayList pagedNodes = new ArrayList();
	        
	        int startRecord = pageIndex * pageSize;
	        int endRecord = (pageIndex + 1) * pageSize;
	        for(int i = startRecord; i < endRecord; i++) {
	            //索引越界了
	            if (i > viewNodes.Count-1 || i < 0) continue;
	
	            Hashtable viewNode = (Hashtable)viewNodes[i];
	            if (viewNode == null) continue;
	            
	            pagedNodes.Add(viewNode);
	        }
	        
	        //Clone,避免业务逻辑层修改了_hasLeaf，引起显示混乱
	        ArrayList pagedNodesClone = CloneNodes(pagedNodes);
	        
	        return pagedNodesClone;
	    }
	
	    /// <summary>
	    /// Children are detached before encoding so the JSON copy holds only each node's own
	    /// fields, then reattached to the originals by id. The returned copies have no children key
	    /// at all, and their values come back in decoded form, with date strings of the
	    /// 19-character shape turned back into DateTime by JSON.Decode.
	    /// </summary>
	    protected ArrayList CloneNodes(ArrayList nodes) {
	        //每个节点的children部分暂时保存
            Hashtable childrenBackup = new Hashtable();
            for(int i=0, c=nodes.Count; i<c; i++) {
                Hashtable node = (Hashtable)nodes[i];
                string id = Convert.ToString(node[IdField]);

                childrenBackup[id] = node[NodesField];
                node.Remove(NodesField);
            }

            string flat_encoded = JSON.Encode(nodes);
            ArrayList nodesClone = (ArrayList)JSON.Decode(flat_encoded);

            //Clone过程没有Clone每个节点的children子项，所以这里需要恢复数据
            for(int i=0, c=nodes.Count; i<c; i++) {
                Hashtable node = (Hashtable)nodes[i];
                string id = Convert.ToString(node[IdField]);
                
                object children = childrenBackup[id];
                if (children != null) {
                    node[NodesField] = children;
                }
            }

            return nodesClone;
	    }
	    
	    public int GetCollapsedCount() {
	        return GetCollapsedView().Count;
	    }
	
	    //默认展开所有节点 expandedAll
	    public void LoadExpandCollapseConfig(HttpRequest Request) {
	        CollapsedData = null;
	
	        string config = Convert.ToString(Request["_ECCONFIG"]);
	        if (!string.IsNullOrEmpty(config)) {
	            Hashtable configObject = (Hashtable)JSON.Decode(config);
	
	            ExpandAll = Convert.ToBoolean(configObject["expandAll"]);
	            ExpandNodes = (ArrayList)configObject["expandNodes"];
	            CollapseNodes = (ArrayList)configObject["collapseNodes"];
	            ExpandLevels = (ArrayList)configObject["expandLevels"];
	            CollapseLevels = (ArrayList)configObject["collapseLevels"];
	            
	            if (ExpandNodes == null) ExpandNodes = new ArrayList();
	            if (CollapseNodes == null) CollapseNodes = new ArrayList();
	            if (ExpandLevels == null) ExpandLevels = new ArrayList();
	            if (CollapseLevels == null) CollapseLevels = new ArrayList();
	        }
	        else {
	            ExpandAll = true;
	            ExpandNodes = new ArrayList();
	            ExpandLevels = new ArrayList();
	            CollapseNodes = new ArrayList();
	            CollapseLevels = new ArrayList();
	        }
	    }
	
	    /// <summary>
	    /// Later checks override earlier ones. In expand-all mode a node starts expanded, is
	    /// collapsed by its level or id, and an id in expandNodes wins over both; expandLevels is
	    /// not read. Otherwise it starts collapsed, is expanded by level or id, and an id in
	    /// collapseNodes wins; collapseLevels is not read. With expandAll false, expandLevels [0]
	    /// and collapseNodes [x], a level-0 node x stays collapsed.
	    /// </summary>
	    protected ArrayList doGetCollapsedView(ArrayList treeList, bool expandedAll, ArrayList expandNodes, ArrayList collapseNodes, ArrayList expandLevels, ArrayList collapseLevels) {
	        Hashtable expandNodesTable = new Hashtable();
	        for(int i=0, c=expandNodes.Count; i<c; i++) {
	            string nodeUID = expandNodes[i].ToString();
	            expandNodesTable[nodeUID] = 1;
	        }
	
	        Hashtable collapseNodesTable = new Hashtable();
	        for(int i=0, c=collapseNodes.Count; i<c; i++) {
	            string nodeUID = collapseNodes[i].ToString();
	            collapseNodesTable[nodeUID] = 1;
	        }
	
	        Hashtable expandLevelsTable = new Hashtable();
	        for(int i=0, c=expandLevels.Count; i<c; i++) {
	            // Levels are keyed as boxed ints, matching the Convert.ToInt32 of _Level below, so
	            // the lookups compare equal.
	            int nodeLevel = Convert.ToInt32(expandLevels[i]);
	            expandLevelsTable[nodeLevel] = 1;
	        }
	
	        Hashtable collapseLevelsTable = new Hashtable();
	        for(int i=0, c=collapseLevels.Count; i<c; i++) {
	            int nodeLevel = Convert.ToInt32(collapseLevels[i]);
	            collapseLevelsTable[nodeLevel] = 1;
	        }
	
	        for(int i=0, c=treeList.Count; i<c; i++) {
	            Hashtable node = (Hashtable)treeList[i];
	            string nodeUID = Convert.ToString(node[IdField]);
	            int nodeLevel = Convert.ToInt32(node["_Level"]);
	            // A node hidden by this view must not keep the row of an earlier one.
	            node.Remove("_ViewIndex");
	
	            if (expandedAll) {
	                // 默认先展开
	                node["_Expanded"] = true;
	
	                if (collapseLevelsTable[nodeLevel] != null) {
	                    node["_Expanded"] = false;
	                }
	
	                if (collapseNodesTable[nodeUID] != null) {
	                    node["_Expanded"] = false;
	                }
	
	                if (expandNodesTable[nodeUID] != null) {
	                    node["_Expanded"] = true;
	                }
	            }
	            else {
	                node["_Expanded"] = false;  // 默认初始是全部折叠,注意和节点完成的_Expanded
	
	                if (expandLevelsTable[nodeLevel] != null) {
	                    node["_Expanded"] = true;
	                }
	
	                if (expandNodesTable[nodeUID] != null) {
	                    node["_Expanded"] = true;
	                }
	
	                if (collapseNodesTable[nodeUID] != null) {
	                    node["_Expanded"] = false;
	                }
	            }
	        }
	
	        ArrayList filterdTreeList = new ArrayList();
	        for(int i=0, c=treeList.Count; i<c; i++) {
	            Hashtable node = (Hashtable)treeList[i];
	
	            // Visibility reads the _Expanded flag of each ancestor, so it can run only after
	            // the loop above has set the flags; an ancestor without the flag, such as the
	            // root, counts as expanded.
	            if (IsVisible(node)) {
	                filterdTreeList.Add(node);
	            }
	        }
	
	        //设置编辑器所需的ID
	        for(int i=0, c=filterdTreeList.Count; i<c; i++) {
	            Hashtable node = (Hashtable)filterdTreeList[i];
	
	            // _ViewIndex is the 0-based row in the visible list.
	            node["_ViewIndex"] = i;
	        }
	
	        return filterdTreeList;
	    }
	
	    /// <summary>
	    /// For each node, each ancestor that is not already present is inserted right before the
	    /// node or descendant it leads to.
	    /// </summary>
	    protected ArrayList FillFilters(ArrayList nodes) {
	        // Ids already present, used so that each missing ancestor is added only once.
	        Hashtable filterdMap = new Hashtable();
	        for(int i=0, c=nodes.Count; i<c; i++) {
	            Hashtable node = nodes[i] as Hashtable;
	            string uid = Convert.ToString(node[IdField]);
	            filterdMap[uid] = node;
	        }
	
	        ArrayList fillerNodes = new ArrayList();
	        for(int i=0, c=nodes.Count; i<c; i++) {
	            Hashtable node = nodes[i] as Hashtable;
	            ArrayList ancestors = GetAncestors(Convert.ToString(node[IdField]));
	            // Reversed so the walk runs from the nearest parent upward, matching the chain
	            // kept in before.
	            ancestors.Reverse();
	            
	            Hashtable before = node;
	            foreach(Hashtable ancestor in ancestors) {
	                string uid = Convert.ToString(ancestor[IdField]);
	                if (filterdMap[uid] == null) {
	                    filterdMap[uid] = ancestor;
	                    fillerNodes.Add(ancestor);

	                    // Records the node this ancestor must precede, which is its own child on
	                    // the path.
	                    ancestor["___after"] = before;
	                }

	                before = ancestor;
	            }
	        }

	        // Fillers were added nearest first, so each one's ___after node is already in the list
	        // when it is inserted. For C under A and B with only C listed, B goes before C, then A
	        // before B, giving [A, B, C].
	        for(int i=0, c=fillerNodes.Count; i<c; i++) {
	            Hashtable node = fillerNodes[i] as Hashtable;
	            int after = nodes.IndexOf(node["___after"] as Hashtable);
	            if (after == -1) throw new Exception();

	            nodes.Insert(after, node);
	            node.Remove("___after");
	        }

	        // The input list is changed in place and also returned.
	        return nodes;
	    }
	
	    //以下是索引方法
	    //返回祖先节点(必须先调用SyncTree,索引虽然变化的时候自动刷新)
	    public ArrayList GetAncestors(string nodeId) {
	        // Ancestors come back top-down, without the node itself or the root, and an id not in
	        // the index gives an empty list. For C under B under A, the loop collects B, then A,
	        // and the reverse gives [A, B].
	        ArrayList parentNodes = new ArrayList();
	        while(true) {
	            Hashtable parentNode = GetParentNode(nodeId);
	            if (parentNode == null || parentNode == RootNode) {
	                break;
	            }
	            parentNodes.Add(parentNode);
	            nodeId = Convert.ToString(parentNode[IdField]);
	        }
	        
	        parentNodes.Reverse();
	        return parentNodes;
	    }
	    
	    public bool IsAncestor(string parentTaskUID, string taskUID) {
	        // A node counts as its own ancestor.
	        if (parentTaskUID == taskUID) return true;
	        
	        ArrayList ancestors = GetAncestors(taskUID);
            for(int i=0,c=ancestors.Count; i<c; i++) {
                Hashtable ancestor = ancestors[i] as Hashtable;
                
                if (ancestor[IdField].ToString() == parentTaskUID) return true;
            }
            
            return false;
	    }
	
	    /// <summary>
	    /// A node whose parent id equals RootNodeId gets RootNode; a parent id that is not in the
	    /// index gives null.
	    /// </summary>
	    public Hashtable GetParentNode(string nodeId) {
	        Hashtable node = (Hashtable)IdNodes[nodeId];
	        if (node != null) {
	            string parentId = Convert.ToString(node[ParentField]);
	            return (Hashtable)IdNodes[parentId];
	        }
	        else {
	            return null;
	        }
	    }
	    
	    /// <summary>
	    /// Returns the node's live child list, not a copy, or null for an unknown id or a node
	    /// without children; RootNodeId gives the top-level list.
	    /// </summary>
	    public ArrayList GetChildNodes(string nodeId) {
	        Hashtable node = (Hashtable)IdNodes[nodeId];
	        if (node == null) {
	            return null;
	        }
	        else {
	            return (ArrayList)node[NodesField];
	        }
	    }
	    
	    public Hashtable GetNode(string nodeId) {
	        return (Hashtable)IdNodes[nodeId];
	    }
	    
		//=================== 工具函数,处理折叠的功能
	    //node = TaksList中的某个节点
	    //判断节点是否可见(父节点全部展开)
	    protected bool IsVisible(Hashtable node) {
	        // The walk ends at the root, whose parent id "" is not in the index. A node is visible
	        // only when every ancestor up to the root is expanded.
	        Hashtable parent = GetParentNode(Convert.ToString(node[IdField]));
	        
	        //TaskList中的根节点
	        if ( parent == null) return true;
	
	        bool expanded = parent["_Expanded"] != null ? Convert.ToBoolean(parent["_Expanded"]) : true;
	        
	        //父折叠
	        if ( ! expanded ) return false;
	        //父展开
	        return  IsVisible(parent);  //递归判断是否折叠，需要判断祖父
	    }
	}
}

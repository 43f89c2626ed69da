/*
 * Converts between a flat list of row Hashtables and a nested tree. ToTree indexes rows by id,
 * then adds each row to its parent's children list, changing the rows in place. Rows with no
 * parent id, a parent id of "-1" or an unknown parent go to the top level. ToList flattens the
 * tree depth-first, parent before children, and rewrites each row's parent id from its position.
 */
using System.Collections;

namespace MeltaZa.Utils
{
	public class Tree
	{
		public Tree()
		{
		}

		public static ArrayList ToTree(ArrayList table, string childrenField, string idField, string parentIdField){
			ArrayList tree = new ArrayList();
			
			Hashtable hold = new Hashtable();
			
			int i=0;
			int n = table.Count;
			Hashtable row;
			for(;i<n;i++){
				row = (Hashtable)table[i]; 
				// Ids match by Hashtable key equality, so the int 5 and the string "5" are
				// different keys. With duplicate ids, the last row becomes the parent target.
				hold[row[idField]] = row;
			}
			
			i=0;
			n=table.Count;
			while(i<n){
				row = (Hashtable)table[i];
				object pId = row[parentIdField];
				if(pId == null || pId.ToString() == "-1"){
					tree.Add(row);
				}else{
					Hashtable parentRow = (Hashtable)hold[pId];
					if(parentRow == null){
						tree.Add(row);
					}else{
						ArrayList children = (ArrayList)parentRow[childrenField];
						if(children == null){
							children = new ArrayList();
							parentRow[childrenField] = children;
						}
						children.Add(row);
					}
				}
				i++;
			}
			return tree;
		}
		public static ArrayList ToList(ArrayList tree, string parentId, string childrenField, string idField, string parentIdField){
			ArrayList rows = new ArrayList();
			for(int i=0, n=tree.Count; i<n; i++){
				Hashtable row = (Hashtable)tree[i];
				// Top-level rows get the given parentId. Deeper rows get their parent's id as a
				// string.
				row[parentIdField] = parentId;
				rows.Add(row);
				ArrayList children = (ArrayList)row[childrenField];
				if(children != null && children.Count > 0){
					ArrayList childrenList = ToList(children, row[idField].ToString(), childrenField, idField, parentIdField);
					rows.AddRange(childrenList);
				}
			}
			return rows;
		}
	}
}

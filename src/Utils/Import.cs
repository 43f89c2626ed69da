/*
 * Reads a project XML document and turns it into nested Hashtables and ArrayLists whose keys are
 * mostly the source element names. ImportXML and ImportFile load the document, and XML2OBJ binds
 * the "ns" prefix that every XPath query relies on. getObjectFromXML then reads the project-level
 * values and builds the calendar, resource, assignment and task lists through the per-section
 * readers. It prunes the calendars' week days, picks a default calendar, and adds extended
 * attributes and outline codes last. The helpers toInt and getDuration turn element text into
 * numbers, and the section readers call them repeatedly.
 */
using System;
using System.Collections;
using System.Xml;

namespace MeltaZa.Utils {
    class Import {
		/// <summary>
		/// Parses XML text held in memory; load errors propagate, and the cast holds because
		/// XML2OBJ returns the Hashtable built by getObjectFromXML. With XmlResolver set to null,
		/// references to external resources are not fetched during loading.
		/// </summary>
		public static Hashtable ImportXML(string xml) {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            
			return (Hashtable) XML2OBJ(doc);
        }
		/// <summary>
		/// Same as ImportXML, but the document is loaded from a path, so file access errors
		/// propagate to the caller.
		/// </summary>
		public static Hashtable ImportFile(string filePath) {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
      	  	doc.Load(filePath);
			
			return (Hashtable) XML2OBJ(doc);
        }
		/// <summary>
		/// XPath 1.0 has no default namespace, so the project namespace must be bound to a prefix;
		/// without "ns", unprefixed queries would match nothing in a namespaced document.
		/// </summary>
		private static object XML2OBJ(XmlDocument doc) {
			XmlNamespaceManager MyNSMgr = new XmlNamespaceManager(doc.NameTable);
			MyNSMgr.AddNamespace("ns", "http://schemas.microsoft.com/project");
			Hashtable MyResult = getObjectFromXML(doc, MyNSMgr);
			return MyResult;
		}
		/// <summary>
		/// All queries are absolute, so results appear only when the root element is Project in the
		/// bound namespace; otherwise every scalar is absent and every list is empty.
		/// </summary>
		private static Hashtable getObjectFromXML(XmlDocument doc, XmlNamespaceManager MyNSMgr) {
			Hashtable obj = new Hashtable();
			XmlNode root = doc.DocumentElement;
			
			// A scalar is added only when its element exists, so a missing element leaves the key
			// absent and the indexer returns null; an unparseable date throws FormatException from
			// Convert.ToDateTime.
			XmlNode node = root.SelectSingleNode("/ns:Project/ns:UID", MyNSMgr);
			if (node != null) obj.Add("UID", node.InnerText);
			node = root.SelectSingleNode("/ns:Project/ns:Name", MyNSMgr);
			if (node != null) obj.Add("Name", node.InnerText);
			node = root.SelectSingleNode("/ns:Project/ns:CreationDate", MyNSMgr);
			if (node != null) obj.Add("CreationDate", Convert.ToDateTime(node.InnerText));
			node = root.SelectSingleNode("/ns:Project/ns:LastSaved", MyNSMgr);
			if (node != null) obj.Add("LastSaved", Convert.ToDateTime(node.InnerText));
			node = root.SelectSingleNode("/ns:Project/ns:StartDate", MyNSMgr);
			if (node != null) obj.Add("StartDate", Convert.ToDateTime(node.InnerText));
			node = root.SelectSingleNode("/ns:Project/ns:FinishDate", MyNSMgr);
			if (node != null) obj.Add("FinishDate", Convert.ToDateTime(node.InnerText));
			node = root.SelectSingleNode("/ns:Project/ns:CalendarUID", MyNSMgr);
			if (node != null) obj.Add("CalendarUID", node.InnerText);
			node = root.SelectSingleNode("/ns:Project/ns:DefaultStartTime", MyNSMgr);
			if (node != null) obj.Add("DefaultStartTime", node.InnerText);
			node = root.SelectSingleNode("/ns:Project/ns:DefaultFinishTime", MyNSMgr);
			if (node != null) obj.Add("DefaultFinishTime", node.InnerText);
			node = root.SelectSingleNode("/ns:Project/ns:MinutesPerDay", MyNSMgr);
			// Empty text or the literal "null" becomes 0 through toInt instead of throwing.
			if (node != null) obj.Add("MinutesPerDay", toInt(node.InnerText));
			node = root.SelectSingleNode("/ns:Project/ns:MinutesPerWeek", MyNSMgr);
			if (node != null) obj.Add("MinutesPerWeek", toInt(node.InnerText));
			node = root.SelectSingleNode("/ns:Project/ns:DaysPerMonth", MyNSMgr);
			if (node != null) obj.Add("DaysPerMonth", toInt(node.InnerText));
			node = root.SelectSingleNode("/ns:Project/ns:WeekStartDay", MyNSMgr);
			if (node != null) obj.Add("WeekStartDay", toInt(node.InnerText));
			// Calendars must be built before the pass below, which rewrites their week days and
			// reads the first calendar's UID.
			obj.Add("Calendars", getCalendars(doc, MyNSMgr));
			obj.Add("Resources", getResources(doc, MyNSMgr));
			obj.Add("Assignments", getAssignments(doc, MyNSMgr));
			obj.Add("Tasks", getTasks(doc, MyNSMgr));
			
			// getCalendars always returns a list, so the loop runs even when it is empty.
			// Calendars without WeekDays are left as they are; the others get an Exceptions list
			// if none was parsed.
			ArrayList calendars = obj["Calendars"] as ArrayList;
			foreach (Hashtable calendar in calendars) {
				ArrayList weekDays = calendar["WeekDays"] as ArrayList;
				if (weekDays == null) continue;
				ArrayList exceptions = calendar["Exceptions"] as ArrayList;
				if (exceptions == null) {
					exceptions = new ArrayList();
					calendar["Exceptions"] = exceptions;
				}
				// Walking backwards keeps removals from skipping entries. For example, DayTypes
				// [0, 1, 2] visit indices 2 and 1 (kept), then index 0 (removed), which leaves [1,
				// 2]; a week day with no DayType key is removed too.
				for (int ii = weekDays.Count - 1; ii >= 0; ii--) {
					Hashtable weekDay = (Hashtable) weekDays[ii];
					if (weekDay["DayType"] == null || weekDay["DayType"].ToString() == "0") {
						weekDays.Remove(weekDay);
					}
				}
			}
			
			// When the project has no CalendarUID or it reads "null", the first calendar's UID is
			// used; with calendars UID "1" and "3" that gives "1", or null if the first calendar
			// had no UID element.
			if (calendars != null && calendars.Count > 0 && (obj["CalendarUID"] == null || obj["CalendarUID"].ToString() == "null")) {
				obj["CalendarUID"] = (calendars[0] as Hashtable)["UID"];
			}
			
			obj.Add("ExtendedAttributes", getExtendedAttributes(doc, MyNSMgr));
			obj.Add("OutlineCodes", getOutlineCodes(doc, MyNSMgr));
			
			return obj;
		}
		/// <summary>
		/// Each OutlineCode becomes a table of child-element names mapped to their text. Masks and
		/// Values first get their concatenated text and are then replaced by lists holding one
		/// name-to-text table per child.
		/// </summary>
		private static ArrayList getOutlineCodes(XmlDocument doc, XmlNamespaceManager MyNSMgr) {
			ArrayList result = new ArrayList();
			XmlNode root = doc.DocumentElement;
			XmlNodeList OutlineCodeNodes = root.SelectNodes("/ns:Project/ns:OutlineCodes/ns:OutlineCode", MyNSMgr);
			foreach (XmlNode OutlineCodeNode in OutlineCodeNodes) {
				XmlNodeList ocChildNodes = OutlineCodeNode.ChildNodes;
				Hashtable item = new Hashtable();
				foreach (XmlNode ocChildNode in ocChildNodes) {
					// The indexer is used rather than Add, so a repeated child name overwrites the
					// earlier value instead of throwing.
					item[ocChildNode.Name] = ocChildNode.InnerText;
					if (ocChildNode.Name == "Masks") {
						ArrayList maskArray = new ArrayList();
						XmlNodeList masks = ocChildNode.ChildNodes;
						foreach (XmlNode MaskNode in masks) {
							Hashtable mask = new Hashtable();
							XmlNodeList maskPropsNode = MaskNode.ChildNodes;
							foreach (XmlNode maskPropNode in maskPropsNode) {
								mask[maskPropNode.Name] = maskPropNode.InnerText; 
							}
							maskArray.Add(mask);
						}
						item["Masks"] = maskArray;
					}
					if (ocChildNode.Name == "Values") {
						ArrayList ValueArray = new ArrayList();
						XmlNodeList values = ocChildNode.ChildNodes;
						foreach (XmlNode ValueNode in values) {
							Hashtable value = new Hashtable();
							XmlNodeList valuePropsNode = ValueNode.ChildNodes;
							foreach (XmlNode valuePropNode in valuePropsNode) {
								value[valuePropNode.Name] = valuePropNode.InnerText; 
							}
							ValueArray.Add(value);
						}
						item["Values"] = ValueArray;
					}
				}
				result.Add(item);
			}
			return result;
		}
		/// <summary>
		/// A flat table per ExtendedAttribute element, from child name to text; repeated child
		/// names keep the last value.
		/// </summary>
		private static ArrayList getExtendedAttributes(XmlDocument doc, XmlNamespaceManager MyNSMgr) {
			ArrayList result = new ArrayList();
			XmlNode root = doc.DocumentElement;
			XmlNodeList EANodes = root.SelectNodes("/ns:Project/ns:ExtendedAttributes/ns:ExtendedAttribute", MyNSMgr);
			foreach (XmlNode EANode in EANodes) {
				XmlNodeList EAChildNodes = EANode.ChildNodes;
				Hashtable item = new Hashtable();
				foreach (XmlNode EAChildNode in EAChildNodes) {
					item[EAChildNode.Name] = EAChildNode.InnerText;
				}
				result.Add(item);
			}
			return result;
		}
		/// <summary>
		/// Only the six listed children are read and the rest are ignored. Add throws
		/// ArgumentException if a calendar repeats one of them, such as two UID elements.
		/// </summary>
		private static ArrayList getCalendars(XmlDocument doc, XmlNamespaceManager MyNSMgr) {
			ArrayList result = new ArrayList();
			XmlNode root = doc.DocumentElement;
			XmlNodeList CalendarNodes = root.SelectNodes("/ns:Project/ns:Calendars/ns:Calendar", MyNSMgr);
			foreach (XmlNode CalendarNode in CalendarNodes) {
				XmlNodeList calChildNodes = CalendarNode.ChildNodes;
				Hashtable item = new Hashtable();
				foreach (XmlNode calChildNode in calChildNodes) {
					switch (calChildNode.Name) {
						case "UID":
							item.Add("UID", calChildNode.InnerText);
							break;
						case "Name":
							item.Add("Name", calChildNode.InnerText.Trim());
							break;
						case "IsBaseCalendar":
							item.Add("IsBaseCalendar", toInt(calChildNode.InnerText));
							break;
						case "BaseCalendarUID":
							item.Add("BaseCalendarUID", calChildNode.InnerText);
							break;
						case "WeekDays":
							item.Add("WeekDays", getWeekDays(calChildNode));
							break;
						case "Exceptions":
							item.Add("Exceptions", getExceptions(calChildNode));
							break;							
					}
				}
				result.Add(item);
			}
			return result;
		}
		/// <summary>
		/// Every child of an Exceptions element becomes one table. Each is seeded with DayType 0
		/// whatever it contains; exceptions are kept in their own list and never go through the
		/// DayType filter in getObjectFromXML.
		/// </summary>
		private static ArrayList getExceptions(XmlNode nd) {
			ArrayList result = new ArrayList();
			XmlNodeList ndList = nd.ChildNodes;
			foreach (XmlNode exceptionNode in ndList) {
				XmlNodeList exceptionChildNodes = exceptionNode.ChildNodes;
				Hashtable item = new Hashtable();
				item.Add("DayType", 0);
				foreach (XmlNode exceptionChildNode in exceptionChildNodes) {
					switch (exceptionChildNode.Name) {
						case "Name":
							item.Add("Name", exceptionChildNode.InnerText.Trim());
							break;
						case "DayWorking":
							item.Add("DayWorking", toInt(exceptionChildNode.InnerText));
							break;
						case "WorkingTimes":
							item.Add("WorkingTimes", getWorkingTimes(exceptionChildNode));
							break;
						case "TimePeriod":
							item.Add("TimePeriod", getTimePeriod(exceptionChildNode));
							break;
					}
						
				}
				
				result.Add(item);
			}
			return result;						
		}
		/// <summary>
		/// Each child of WeekDays becomes one table, and a new table is made per iteration so
		/// entries are not shared. Missing children simply leave keys out.
		/// </summary>
		private static ArrayList getWeekDays(XmlNode nd) {
			ArrayList result = new ArrayList();
			XmlNodeList weekDayNodes = nd.ChildNodes;
			Hashtable weekDay = new Hashtable();
			foreach (XmlNode weekDayNode in weekDayNodes) {				
				weekDay = new Hashtable();				
				XmlNodeList weekDayChildNodes = weekDayNode.ChildNodes;
				foreach (XmlNode weekDayChildNode in weekDayChildNodes) {
					switch (weekDayChildNode.Name) {
						case "DayType":
							weekDay.Add("DayType", toInt(weekDayChildNode.InnerText));
							break;
						case "DayWorking":
							weekDay.Add("DayWorking", toInt(weekDayChildNode.InnerText));
							break;
						case "WorkingTimes":
							weekDay.Add("WorkingTimes", getWorkingTimes(weekDayChildNode));
							break;
						case "TimePeriod":
							weekDay.Add("TimePeriod", getTimePeriod(weekDayChildNode));
							break;
					}
				}				
				result.Add(weekDay);
			}						
			return result;
		}
		/// <summary>
		/// Returns a table with FromDate and ToDate as DateTime values, either of which may be
		/// absent.
		/// </summary>
		private static Hashtable getTimePeriod(XmlNode nd) {
			Hashtable item = new Hashtable();
			XmlNodeList tpList = nd.ChildNodes;
			foreach (XmlNode tpNode in tpList) {
				switch (tpNode.Name) {
					case "FromDate":
						item.Add("FromDate", Convert.ToDateTime(tpNode.InnerText));
						break;
					case "ToDate":
						item.Add("ToDate", Convert.ToDateTime(tpNode.InnerText));
						break;
				}
			}
			
			return item;
		}
		/// <summary>
		/// Each working time becomes a table with FromTime and ToTime as TimeSpans. For example,
		/// "08:00:00" parses to today's date at 8:00, and TimeOfDay keeps only 08:00:00.
		/// </summary>
		private static ArrayList getWorkingTimes(XmlNode nd) {
			Hashtable item = new Hashtable();			
			ArrayList result = new ArrayList();
			XmlNodeList wtNodes = nd.ChildNodes;
			XmlNodeList wtChildNodes;
			foreach (XmlNode wtNode in wtNodes) {
				wtChildNodes = wtNode.ChildNodes;
				item = new Hashtable();
				
				foreach (XmlNode wtChildNode in wtChildNodes) {
					switch (wtChildNode.Name) {
						case "FromTime":
							item.Add("FromTime", Convert.ToDateTime(wtChildNode.InnerText).TimeOfDay);
							break;
						case "ToTime":
							item.Add("ToTime", Convert.ToDateTime(wtChildNode.InnerText).TimeOfDay);
							break;
					}
				}
				result.Add(item);
			}		
			
			return result;	
		}
		/// <summary>
		/// Reads each Task's children into a table, converting known fields and ignoring unknown
		/// ones. Repeated PredecessorLink, Baseline and ExtendedAttribute elements are collected
		/// into lists, and the tasks are filtered after the loop.
		/// </summary>
		private static ArrayList getTasks(XmlDocument doc, XmlNamespaceManager MyNSMgr) {
			ArrayList result = new ArrayList();
			XmlNode root = doc.DocumentElement;
			XmlNodeList TaskNodes = root.SelectNodes("/ns:Project/ns:Tasks/ns:Task", MyNSMgr);
			foreach (XmlNode TaskNode in TaskNodes) {
				XmlNodeList taChildNodes = TaskNode.ChildNodes;
				Hashtable item = new Hashtable();
				
				foreach (XmlNode taChildNode in taChildNodes) {
					switch (taChildNode.Name) {
						case "UID":
							item.Add("UID", taChildNode.InnerText);
							break;
						case "ID":
							item.Add("ID", toInt(taChildNode.InnerText));
							break;
						case "Name":
							item.Add("Name", taChildNode.InnerText.Trim());
							break;
						case "Type":
							item.Add("Type", toInt(taChildNode.InnerText));
							break;
						case "CreateDate":
							item.Add("CreateDate", Convert.ToDateTime(taChildNode.InnerText));
							break;
						case "OutlineNumber":
							item.Add("OutlineNumber", taChildNode.InnerText);
							break;
						case "OutlineLevel":
							item.Add("OutlineLevel", toInt(taChildNode.InnerText));
							break;
						case "Start":
							item.Add("Start", Convert.ToDateTime(taChildNode.InnerText));
							break;
						case "Finish":
							item.Add("Finish", Convert.ToDateTime(taChildNode.InnerText));
							break;
						case "Duration":
							// Duration, ActualDuration and Work all go through getDuration, so
							// they are stored as whole hours.
							item.Add("Duration", getDuration(taChildNode.InnerText));
							break;
						case "DurationFormat":
							item.Add("DurationFormat", toInt(taChildNode.InnerText));
							break;
						case "ActualStart":
							// An empty ActualStart or ActualFinish is skipped, because
							// Convert.ToDateTime throws on an empty string; other date fields such
							// as ConstraintDate get no such guard.
							if (!String.IsNullOrEmpty(taChildNode.InnerText)) {
								item.Add("ActualStart", Convert.ToDateTime(taChildNode.InnerText));
							}
							break;	
						case "ActualFinish":
							if (!String.IsNullOrEmpty(taChildNode.InnerText)) {							
								item.Add("ActualFinish", Convert.ToDateTime(taChildNode.InnerText));
							}
							break;
						case "ActualDuration":
							item.Add("ActualDuration", getDuration(taChildNode.InnerText));
							break;
						case "PercentComplete":
							item.Add("PercentComplete", toInt(taChildNode.InnerText));
							break;
						case "ConstraintType":
							item.Add("ConstraintType", toInt(taChildNode.InnerText));
							break;	
						case "ConstraintDate":
							item.Add("ConstraintDate", Convert.ToDateTime(taChildNode.InnerText));
							break;	
						case "IsSubproject":
							item.Add("IsSubproject", toInt(taChildNode.InnerText));
							break;		
						case "IsSubprojectReadOnly":
							item.Add("IsSubprojectReadOnly", toInt(taChildNode.InnerText));
							break;		
						case "Milestone":
							item.Add("Milestone", toInt(taChildNode.InnerText));
							break;		
						case "Summary":
							item.Add("Summary", toInt(taChildNode.InnerText));
							break;		
						case "Critical":
							item.Add("Critical", toInt(taChildNode.InnerText));
							break;		
						case "Priority":
							item.Add("Priority", toInt(taChildNode.InnerText));
							break;		
						case "Work":
							item.Add("Work", getDuration(taChildNode.InnerText));
							break;		
						case "Estimated":
							item.Add("Estimated", toInt(taChildNode.InnerText));
							break;	
						case "Hyperlink":
							item.Add("Hyperlink", taChildNode.InnerText);
							break;	
						case "HyperlinkAddress":
							item.Add("HyperlinkAddress", taChildNode.InnerText);
							break;			
						case "Notes":
							item.Add("Notes", taChildNode.InnerText);
							break;							
						case "WBS":
							item.Add("WBS", taChildNode.InnerText);
							break;	
						// Each PredecessorLink element yields one table, appended to the list
						// already stored under the same key if an earlier link was seen, so the
						// task ends up with every link in document order.
						case "PredecessorLink":
							ArrayList predecessorLinks = new ArrayList();
							Hashtable predecessorLink = new Hashtable();
							XmlNodeList plNodes = taChildNode.ChildNodes;
							if (item.ContainsKey("PredecessorLink")) {
								predecessorLinks = (ArrayList)item["PredecessorLink"];
							}
							foreach (XmlNode plNode in plNodes) {
								switch (plNode.Name) {
									case "PredecessorUID":
										predecessorLink.Add("PredecessorUID", plNode.InnerText);
										break;
									case "Type":
										predecessorLink.Add("Type", toInt(plNode.InnerText));
										break;	
									case "LinkLag":
										predecessorLink.Add("LinkLag", toInt(plNode.InnerText));
										break;	
									case "LagFormat":
										predecessorLink.Add("LagFormat", toInt(plNode.InnerText));
										break;
								}
							}
							predecessorLinks.Add(predecessorLink);
							if (item.ContainsKey("PredecessorLink")) {	
								item["PredecessorLink"] = predecessorLinks;
							}
							else {
								item.Add("PredecessorLink", predecessorLinks);
							}
							break;
						// The list is stored under "BaseLine" with a capital L, not the element
						// name "Baseline", so readers must use that spelling; each Baseline
						// element adds one table.
						case "Baseline":
							ArrayList baselines = new ArrayList();
							Hashtable baseline = new Hashtable();
							XmlNodeList blNodes = taChildNode.ChildNodes;
							if (item.ContainsKey("BaseLine")) {
								baselines = (ArrayList)item["BaseLine"];
							}
							foreach (XmlNode blNode in blNodes) {
								switch (blNode.Name) {
									case "Start":
										baseline.Add("Start", Convert.ToDateTime(blNode.InnerText));
										break;
									case "Finish":
										baseline.Add("Finish", Convert.ToDateTime(blNode.InnerText));
										break;	
									case "Duration":
										baseline.Add("Duration", getDuration(blNode.InnerText));
										break;										
								}
							}
							baselines.Add(baseline);						
							item["BaseLine"] = baselines;
							break;
						case "ExtendedAttribute":
							// The Hashtable indexer returns null for a missing key, so the first
							// ExtendedAttribute creates the list and later ones append to it.
							ArrayList extendedAttributes = (ArrayList)item["ExtendedAttribute"];
							if (extendedAttributes == null) {
								extendedAttributes = new ArrayList();
								item["ExtendedAttribute"] = extendedAttributes;
							}
							Hashtable extendedAttribute = new Hashtable();
							XmlNodeList eaNodes = taChildNode.ChildNodes;
							foreach(XmlNode eaNode in eaNodes) {
								extendedAttribute[eaNode.Name] = eaNode.InnerText;						
							}
							extendedAttributes.Add(extendedAttribute);
							break;
					}
				}
				// ToString is called on the UID value, so every Task must have a UID element;
				// tasks whose UID text is "0" are left out.
				if (item["UID"].ToString() == "0") continue;
				result.Add(item);
			}
			// Tasks with no OutlineNumber element are dropped; going backwards keeps RemoveAt from
			// shifting entries that have not been visited yet.
			for (int ii = result.Count - 1; ii >= 0; ii--) {
				Hashtable task = (Hashtable) result[ii];
				if (task["OutlineNumber"] == null) {
					result.RemoveAt(ii);
				}
			}
			return result;
		}
		private static int getDuration(string p) {			
			if (string.IsNullOrEmpty(p)) return 0;
			// This exact string returns 0 before the numeric parsing below, which would throw on
			// the text "null".
			if (p == "PTnullH0M0S") return 0;
			p = p.Substring(2);
			string[] pr = p.Split("PTHMS".ToCharArray());
			double hh = Convert.ToDouble(pr[0]);
			double mm = Convert.ToDouble(pr[1]);
			double ss = Convert.ToDouble(pr[2]);
			mm += ss / 60;
			hh += mm / 60;
			return (int)hh;
		}
		/// <summary>
		/// Each Assignment becomes a table with TaskUID, ResourceUID and Units as a double; other
		/// children are ignored.
		/// </summary>
		private static ArrayList getAssignments(XmlDocument doc, XmlNamespaceManager MyNSMgr) {
			ArrayList result = new ArrayList();
			XmlNode root = doc.DocumentElement;
			XmlNodeList AssignmentNodes = root.SelectNodes("/ns:Project/ns:Assignments/ns:Assignment", MyNSMgr);
			foreach (XmlNode AssignmentNode in AssignmentNodes) {
				XmlNodeList asChildNodes = AssignmentNode.ChildNodes;
				Hashtable item = new Hashtable();
				foreach (XmlNode asChildNode in asChildNodes) {
					switch (asChildNode.Name) {
						case "TaskUID":
							item.Add("TaskUID", asChildNode.InnerText);
							break;
						case "ResourceUID":
							item.Add("ResourceUID", asChildNode.InnerText);
							break;
						case "Units":
							item.Add("Units", Convert.ToDouble(asChildNode.InnerText));
							break;
					}
				}
				// Assignments whose ResourceUID converts to -65535 are left out; a missing
				// ResourceUID converts to 0 through toInt, so that assignment is kept.
				if (toInt(item["ResourceUID"]) != -65535) result.Add(item);
			}
			return result;
		}
		/// <summary>
		/// Like tasks, every Resource must have a UID element, since ToString is called on it, and
		/// resources whose UID text is "0" are skipped.
		/// </summary>
		private static ArrayList getResources(XmlDocument doc, XmlNamespaceManager MyNSMgr) {
			ArrayList result = new ArrayList();
			XmlNode root = doc.DocumentElement;
			XmlNodeList ResourceNodes = root.SelectNodes("/ns:Project/ns:Resources/ns:Resource", MyNSMgr);
			foreach (XmlNode ResourceNode in ResourceNodes) {
				XmlNodeList resChildNodes = ResourceNode.ChildNodes;
				Hashtable item = new Hashtable();
				foreach (XmlNode resChildNode in resChildNodes) {
					switch (resChildNode.Name) {
						case "UID":
							item.Add("UID", resChildNode.InnerText);
							break;
						case "Name":
							item.Add("Name", resChildNode.InnerText.Trim());
							break;
						case "Type":
							item.Add("Type", toInt(resChildNode.InnerText));
							break;
						case "MaxUnits":
							item.Add("MaxUnits", Convert.ToDouble(resChildNode.InnerText));
							break;
					}
				}
				if (item["UID"].ToString() == "0") continue;
				result.Add(item);
			}
			return result;
		}
			
		/// <summary>
		/// Null, empty and the literal "null" all give 0. Any other value is converted through its
		/// string form, so "1.5" throws FormatException and text beyond the Int32 range throws
		/// OverflowException.
		/// </summary>
		private static int toInt(object o) {
			if (o == null || o.ToString() == "") return 0;
			if (o.ToString() == "null") return 0;
			return Convert.ToInt32(o.ToString());
		}
	}//Class end
}

/*
 * Builds export output for a web response or a file. ToExcel streams an HTML table holding one
 * image as an .xls attachment and then ends the response. ToXML turns a project hashtable
 * (calendars, extended attributes, outline codes, tasks, resources and assignments) into a project
 * XML string. Along the way it fills in defaults, renumbers tasks and resources from 1, and
 * rewrites cross-references to the new numbers, changing the passed hashtable as it goes.
 * ToXMLFile writes that string to disk.
 */
namespace MeltaZa.Utils
{
    using System;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Collections;
	
    class Export
    {
		/// <summary>
		/// Decoded afresh on each call. The result is one base calendar with UID 1, an empty name
		/// and no exceptions, whose seven week days make days 1 and 7 non-working.
		/// </summary>
		protected static ArrayList GetDefaultCalendars()
		{
			return (ArrayList)JSON.Decode("[{UID: 1,IsBaseCalendar: 1,BaseCalendarUID:-1,Name: '',WeekDays: [{DayType: 1,DayWorking: 0},{DayType: 2,DayWorking: 1},{DayType: 3,DayWorking: 1},{DayType: 4,DayWorking: 1},{DayType: 5,DayWorking: 1},{DayType: 6,DayWorking: 1},{DayType: 7,DayWorking: 0}],Exceptions:[]}]");
		}
        public static void ToExcel(string url, string FileName)
        {
            // Clears anything already buffered, so the attachment holds only the table markup.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.Charset = "UTF-8";
            HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
            // The file name is URL-encoded in UTF-8 so that non-ASCII names survive in the header,
            // and .xls is appended to it.
            HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(FileName, System.Text.Encoding.UTF8) + ".xls");
            HttpContext.Current.Response.ContentType = "application/ms-excel"; // 设置输出文件类型为excel文件。 
            // The table holding the image is rendered itself; Mono's GridView renders only the
            // table that it builds from bound data, not one added to its Controls.
            System.Web.UI.WebControls.GridView GridView1 = new System.Web.UI.WebControls.GridView();
            Table table = new Table();//创建表格
            GridViewRow HeadFirstRow = new GridViewRow(5, 5, DataControlRowType.Footer, DataControlRowState.Normal);
            TableCell cell = new TableCell();
            System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
            img.ImageUrl = url;
            cell.Controls.Add(img);
            HeadFirstRow.Cells.Add(cell);
            GridView1.Controls.Add(table);
            table.Controls.Add(HeadFirstRow);
            StringWriter sw = new StringWriter();
            HtmlTextWriter htw = new HtmlTextWriter(sw);
            // Only the table is rendered into the string writer. The content is HTML, which the
            // .xls name and content type ask the client to open as a spreadsheet.
            table.RenderControl(htw);
            HttpContext.Current.Response.Write(sw.ToString());
            // Ends the response, so code after ToExcel in the same request does not run.
            HttpContext.Current.Response.End();
        }
		private static string ToDateTimeString(object o)
		{
			// A missing value gives an empty string, which the task Start and Finish checks below
			// use to leave those elements out.
			if (o == null) return "";
			// The T is copied literally, giving year-month-day, a T, then 24-hour time to the
			// second, with no time zone.
			return Convert.ToDateTime(o).ToString("yyyy-MM-ddTHH:mm:ss");
		}
		private static string ToCDATAString(object o)
		{
			string cdatastr = Convert.ToString(o);
			// Text holding <, > or & is wrapped in a CDATA section instead of being escaped, so
			// R&D becomes <![CDATA[R&D]]>. Other text passes unchanged, and null becomes an empty
			// string.
			if (cdatastr.IndexOf("<") != -1 || cdatastr.IndexOf(">") != -1 || cdatastr.IndexOf("&") != -1)
			{
				cdatastr = "<![CDATA["+cdatastr+"]]>";
			}
			return cdatastr;
		}


		public static string ToXML( Hashtable hs)
		{
			
			
			// Defaults are written into hs itself, so the caller sees them after the call.
			if (hs["CreationDate"] == null) hs["CreationDate"] = DateTime.Now;
			if (hs["WeekStartDay"] == null) hs["WeekStartDay"] = 0;
			if (hs["DefaultStartTime"] == null) hs["DefaultStartTime"] = "08:00:00";
			if (hs["DefaultFinishTime"] == null) hs["DefaultFinishTime"] = "17:00:00";
			if (hs["MinutesPerDay"] == null) hs["MinutesPerDay"] = 480;
			if (hs["MinutesPerWeek"] == null) hs["MinutesPerWeek"] = 2400;
			if (hs["DaysPerMonth"] == null) hs["DaysPerMonth"] = 20;
			// 日历定义
			ArrayList cs = (ArrayList)hs["Calendars"];
			// With no calendars, the default calendar replaces them and becomes the project
			// calendar, UID "1", before CalendarUID is written.
			if (cs == null || cs.Count == 0)
			{
				cs = GetDefaultCalendars();
				hs["Calendars"] = cs;
				hs["CalendarUID"] = "1";
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" standalone=\"yes\"?><Project xmlns=\"http://schemas.microsoft.com/project\">");
			sb.Append("<SaveVersion>1000</SaveVersion>");
			sb.Append("<UID>"+ hs["UID"] + "</UID>");
			sb.Append("<Name>" + ToCDATAString(hs["Name"]) + "</Name>");
			sb.Append("<StartDate>" + ToDateTimeString(hs["StartDate"]) + "</StartDate>");
            sb.Append("<FinishDate>" + ToDateTimeString(hs["FinishDate"]) + "</FinishDate>");
			sb.Append("<CreationDate>" + ToDateTimeString(hs["CreationDate"]) + "</CreationDate>");
			sb.Append("<CalendarUID>" + hs["CalendarUID"] + "</CalendarUID>");
			sb.Append("<DefaultStartTime>" + hs["DefaultStartTime"] + "</DefaultStartTime>");
			sb.Append("<DefaultFinishTime>" + hs["DefaultFinishTime"] + "</DefaultFinishTime>");
			sb.Append("<MinutesPerDay>" + hs["MinutesPerDay"] + "</MinutesPerDay>");
			sb.Append("<MinutesPerWeek>" + hs["MinutesPerWeek"] + "</MinutesPerWeek>");
			sb.Append("<DaysPerMonth>" + hs["DaysPerMonth"] + "</DaysPerMonth>");
			sb.Append("<WeekStartDay>" + hs["WeekStartDay"] + "</WeekStartDay>");
			sb.Append("<ProjectExternallyEdited>0</ProjectExternallyEdited>");
			
			sb.Append("<Calendars>");
			// Each calendar entry must be a hashtable. IsBaseCalendar defaults to 1 and
			// BaseCalendarUID to -1 when absent.
			foreach (Hashtable c in cs)
			{
				sb.Append("<Calendar>");
				sb.Append("<UID>" + c["UID"] + "</UID>");
				sb.Append("<Name>" + ToCDATAString(c["Name"]) + "</Name>");
				sb.Append("<IsBaseCalendar>" + (c["IsBaseCalendar"] == null ? 1 : c["IsBaseCalendar"]) + "</IsBaseCalendar>");
				sb.Append("<BaseCalendarUID>" + (c["BaseCalendarUID"] == null ? -1 : c["BaseCalendarUID"]) + "</BaseCalendarUID>");
                
				ArrayList WeekDays = (ArrayList)c["WeekDays"];
				ArrayList Exceptions = (ArrayList)c["Exceptions"];
				
				
				if (Exceptions == null) Exceptions = new ArrayList();
				
				// Without WeekDays, neither WeekDays nor Exceptions is written for this calendar.
				if (WeekDays != null)
				{
					sb.Append("<WeekDays>");
					
					foreach (Hashtable WeekDay in WeekDays)
					{
                        // Week days with DayType 0 are not written here. They are appended to this
                        // calendar's Exceptions list, which is the caller's own list when one was
                        // given, and are emitted below as exceptions.
                        if (WeekDay["DayType"].ToString() == "0")//DayType为0的日期放入异常日期中
                        {
                            Exceptions.Add(WeekDay);
                        }
                        else
                        {
                            sb.Append("<WeekDay>");
                            sb.Append("<DayType>" + WeekDay["DayType"] + "</DayType>");
                            sb.Append("<DayWorking>" + WeekDay["DayWorking"] + "</DayWorking>");
                            ArrayList WorkTimes = (ArrayList)WeekDay["WorkingTimes"];
                            if (WorkTimes != null)
                            {
                                sb.Append("<WorkingTimes>");
                                foreach (Hashtable WorkTime in WorkTimes)
                                {
                                    sb.Append("<WorkingTime>");
                                    sb.Append("<FromTime>" + WorkTime["FromTime"] + "</FromTime>");
                                    sb.Append("<ToTime>" + WorkTime["ToTime"] + "</ToTime>");
                                    sb.Append("</WorkingTime>");
                                }
                                sb.Append("</WorkingTimes>");
                            }
                            sb.Append("</WeekDay>");
                        }
					}
					sb.Append("</WeekDays>");
					if (Exceptions != null)
					{
						sb.Append("<Exceptions>");
						
						foreach (Hashtable Exception in Exceptions)
						{
							sb.Append("<Exception>");
							// Each exception is written as a single occurrence over its
							// TimePeriod, which every exception entry needs because its dates are
							// read directly.
							sb.Append("<EnteredByOccurrences>0</EnteredByOccurrences>");
							sb.Append("<Occurrences>1</Occurrences>");
							sb.Append("<Type>1</Type>");
							sb.Append("<DayWorking>" + Exception["DayWorking"] + "</DayWorking>");
							sb.Append("<TimePeriod>");
							Hashtable TimePeriod = (Hashtable)Exception["TimePeriod"];
							sb.Append("<FromDate>" + ToDateTimeString(TimePeriod["FromDate"]) + "</FromDate>");
							sb.Append("<ToDate>" + ToDateTimeString(TimePeriod["ToDate"]) + "</ToDate>");
							sb.Append("</TimePeriod>");
							ArrayList WorkTimes = (ArrayList)Exception["WorkingTimes"];
							if (WorkTimes != null)
							{
								sb.Append("<WorkingTimes>");
								foreach (Hashtable WorkTime in WorkTimes)
								{
									sb.Append("<WorkingTime>");
									sb.Append("<FromTime>" + WorkTime["FromTime"] + "</FromTime>");
									sb.Append("<ToTime>" + WorkTime["ToTime"] + "</ToTime>");
									sb.Append("</WorkingTime>");
								}
								sb.Append("</WorkingTimes>");
							}
							sb.Append("</Exception>");
						}
						sb.Append("</Exceptions>");
					}
				}
				sb.Append("</Calendar>");
			}
			sb.Append("</Calendars>");
			
			// 扩展属性定义
			ArrayList extendedAttributes = (ArrayList)hs["ExtendedAttributes"];
			if (extendedAttributes != null)
			{
				sb.Append("<ExtendedAttributes>");
				foreach (Hashtable extendedAttribute in extendedAttributes)
				{
					sb.Append("<ExtendedAttribute>");
                    sb.Append("<FieldID>" + extendedAttribute["FieldID"] + "</FieldID>");
					sb.Append("<FieldName>" + ToCDATAString(extendedAttribute["FieldName"]) + "</FieldName>");
					if (extendedAttribute["Ltuid"] != null) sb.Append("<Ltuid>" + extendedAttribute["Ltuid"] + "</Ltuid>");
					sb.Append("</ExtendedAttribute>");
				}
				sb.Append("</ExtendedAttributes>");
			}
			
			// 大纲码定义
			ArrayList outlineCodes = (ArrayList)hs["OutlineCodes"];
			if (outlineCodes != null)
			{
				sb.Append("<OutlineCodes>");
				foreach (Hashtable outlineCode in outlineCodes)
				{
					sb.Append("<OutlineCode>");
					// Guid, Masks and Values are each optional; a missing list leaves its element
					// out entirely.
					if (outlineCode["Guid"] != null) sb.Append("<Guid>" + outlineCode["Guid"] + "</Guid>");
					ArrayList masks = (ArrayList)outlineCode["Masks"];
					if (masks != null)
					{
						sb.Append("<Masks>");
						foreach (Hashtable mask in masks)
						{
							sb.Append("<Mask>");
							sb.Append("<Level>" + mask["Level"] + "</Level>");
							sb.Append("<Type>" + mask["Type"] + "</Type>");
							sb.Append("<Length>" + mask["Length"] + "</Length>");
							sb.Append("<Separator>" + mask["Separator"] + "</Separator>");
							sb.Append("</Mask>");
						}
						sb.Append("</Masks>");
					}
					ArrayList values = (ArrayList)outlineCode["Values"];
					if (values != null)
					{
						sb.Append("<Values>");
						foreach (Hashtable value in values)
						{
							sb.Append("<Value>");
							sb.Append("<ValueID>" + value["ValueID"] + "</ValueID>");
							sb.Append("<FieldGUID>" + value["FieldGUID"] + "</FieldGUID>");
							sb.Append("<ParentValueID>" + value["ParentValueID"] + "</ParentValueID>");
							sb.Append("<Type>" + value["Type"] + "</Type>");
							sb.Append("<Value>" + ToCDATAString(value["Value"]) + "</Value>");
							sb.Append("</Value>");
						}
						sb.Append("</Values>");
					}
					sb.Append("</OutlineCode>");
				}
				sb.Append("</OutlineCodes>");
			}
			
			// 分配关系定义
            ArrayList Assignments = new ArrayList();

			// 任务定义准备
			Hashtable taskHashtable = new Hashtable();//通过原UID存Task
			// Keyed by the new integer UID, which task-level assignments carry after renumbering.
			Hashtable taskUIDHashtable = new Hashtable(); //通过UID存Task
			
			// Tasks must be present, since the loop below reads the list and each task's UID
			// directly.
			ArrayList tasks = (ArrayList)hs["Tasks"];
			int tidindex = 1;//重新起始ID
			// Renumbers tasks 1..n in list order, overwriting task["UID"] in the caller's data.
			// Tasks with UIDs 10 and 20 become 1 and 2, and taskHashtable["10"] points at the
			// first. If two tasks share an old UID, the later one takes that key.
			foreach (Hashtable task in tasks)//遍历task
			{
				taskHashtable[task["UID"].ToString()] = task;//task存入临时变量
				task["UID"] = tidindex++;//确保UID唯一性
				taskUIDHashtable[task["UID"]] = task;//将task按照新的UID存入taskUIDHashtable
			}

			// 任务定义
			sb.Append("<Tasks>");
			// ID runs 1..n in the same order as the new UIDs, so each task's ID equals its UID.
			int taskId = 1;
			foreach (Hashtable task in tasks)
			{
				sb.Append("<Task>");
				sb.Append("<IsNull>0</IsNull>");
				sb.Append("<UID>" + task["UID"] + "</UID>");
				sb.Append("<ID>" + taskId++ + "</ID>");
				sb.Append("<Name>" + ToCDATAString(task["Name"]) + "</Name>");
				// Type defaults to 1 and Estimated to 0 when missing. Critical is always written,
				// and is empty when absent.
				sb.Append("<Type>" + (task["Type"] == null ? 1 : task["Type"]) + "</Type>");
				sb.Append("<OutlineNumber>" + task["OutlineNumber"] + "</OutlineNumber>");
				sb.Append("<OutlineLevel>" + task["OutlineLevel"] + "</OutlineLevel>");
				sb.Append("<Priority>" + task["Priority"] + "</Priority>");
				string start = ToDateTimeString(task["Start"]);
				string finish = ToDateTimeString(task["Finish"]);
				// Start and Finish are left out when absent rather than written empty.
				if (!string.IsNullOrEmpty(start))
				{
					sb.Append("<Start>" + start + "</Start>");
				}
				if (!string.IsNullOrEmpty(finish))
				{
					sb.Append("<Finish>" + finish + "</Finish>");
				}
				// Duration is taken as hours and rounded by Convert.ToInt32, which rounds halves
				// to even, so 7.5 and 8.5 both give PT8H0M0S. Work is written as it stands,
				// without rounding.
				if (task["Duration"] != null) sb.Append("<Duration>PT" + Convert.ToInt32(task["Duration"]) + "H0M0S</Duration>");
				if (task["Work"] != null) sb.Append("<Work>PT" + task["Work"] + "H0M0S</Work>");
				if (task["DurationFormat"] != null) sb.Append("<DurationFormat>" + task["DurationFormat"] + "</DurationFormat>");
				sb.Append("<Estimated>" + (task["Estimated"] == null ? 0 : task["Estimated"]) + "</Estimated>");
				if (task["PercentComplete"] != null) sb.Append("<PercentComplete>" + task["PercentComplete"] + "</PercentComplete>");
				if (task["Milestone"] != null) sb.Append("<Milestone>" + task["Milestone"] + "</Milestone>");
				if (task["Summary"] != null) sb.Append("<Summary>" + task["Summary"] + "</Summary>");
				sb.Append("<Critical>" + task["Critical"] + "</Critical>");
				if (task["Hyperlink"] != null)
				{
					sb.Append("<Hyperlink>" + ToCDATAString(task["Hyperlink"]) + "</Hyperlink>");
				}
				if (task["HyperlinkAddress"] != null)
				{
					sb.Append("<HyperlinkAddress>" + ToCDATAString(task["HyperlinkAddress"]) + "</HyperlinkAddress>");
				}
				if (task["ConstraintType"] != null) sb.Append("<ConstraintType>" + task["ConstraintType"] + "</ConstraintType>");
				if (task["ConstraintDate"] != null) sb.Append("<ConstraintDate>" + ToDateTimeString(task["ConstraintDate"]) + "</ConstraintDate>");
				if (task["Notes"] != null) sb.Append("<Notes>" + ToCDATAString(task["Notes"]) + "</Notes>");
				sb.Append("<FixedCostAccrual>3</FixedCostAccrual>");

				// 前置任务
				if (task["PredecessorLink"] != null)
				{
					ArrayList links = new ArrayList();
					// PredecessorLink may be one hashtable or an ArrayList of them; a single link
					// is wrapped so that both cases go through one loop.
					if (task["PredecessorLink"].GetType() != typeof(ArrayList))
					{
						links.Add(task["PredecessorLink"]);
					}
					else
					{
						links = (ArrayList)task["PredecessorLink"];
					}
					foreach (Hashtable link in links)
					{
						// Links resolve by original UID, and a link to a UID not among the tasks
						// is dropped. A kept link's PredecessorUID is rewritten in place to the
						// new number, so old 20 becomes 2.
						Hashtable predecessor = (Hashtable)taskHashtable[link["PredecessorUID"].ToString()];
						if (predecessor == null) continue;
						link["PredecessorUID"] = predecessor["UID"];
						sb.Append("<PredecessorLink>");
						sb.Append("<CrossProject>0</CrossProject>");
						sb.Append("<PredecessorUID>" + link["PredecessorUID"] + "</PredecessorUID>");
						sb.Append("<Type>" + link["Type"] + "</Type>");
						sb.Append("<LinkLag>" + link["LinkLag"] + "</LinkLag>");
						sb.Append("<LagFormat>" + link["LagFormat"] + "</LagFormat>");
						sb.Append("</PredecessorLink>");
					}
				}

				// 任务扩展属性
				ArrayList taskAttributes = (ArrayList)task["ExtendedAttribute"];
				// Task extended attributes are written inline, with no wrapping element.
				if (taskAttributes != null)
				{
					foreach (Hashtable taskAttribute in taskAttributes)
					{
						sb.Append("<ExtendedAttribute>");
						sb.Append("<FieldID>" + taskAttribute["FieldID"] + "</FieldID>");
						sb.Append("<Value>" + ToCDATAString(taskAttribute["Value"]) + "</Value>");
						if (taskAttribute["ValueGUID"] != null) sb.Append("<ValueGUID>" + taskAttribute["ValueGUID"] + "</ValueGUID>");
						sb.Append("</ExtendedAttribute>");
					}
				}
				sb.Append("</Task>");

				// 任务自身的分配
				ArrayList taskAssignments = (ArrayList)task["Assignments"];
				// A task's own assignments get its new UID as TaskUID. A task with none gets one
				// default assignment with ResourceUID -65535, so every task yields at least one
				// Assignment element.
				if (taskAssignments != null && taskAssignments.Count != 0)
				{
					foreach (Hashtable taskAssignment in taskAssignments)
					{
						taskAssignment["TaskUID"] = task["UID"];
					}
					Assignments.AddRange(taskAssignments);
				}
				else
				{
					Hashtable defaultAssignment = new Hashtable();
					defaultAssignment["ResourceUID"] = -65535;
					defaultAssignment["TaskUID"] = task["UID"];
					defaultAssignment["Units"] = 100;
					Assignments.Add(defaultAssignment);
				}
			}
			sb.Append("</Tasks>");
			
			// 资源ID管理
			Hashtable rid = new Hashtable();
			// Resources are renumbered 1..n in list order; rid maps the original UID, as a string,
			// to the new one.
			int ridindex = 1; // 从 1 开始编号
			// A missing Resources list writes an empty Resources element; each listed resource
			// needs a UID.
			ArrayList resources = (ArrayList)hs["Resources"];
			if (resources == null) resources = new ArrayList();
			sb.Append("<Resources>");
			foreach (Hashtable resource in resources)
			{
					int nowrid = ridindex++;
					rid[resource["UID"].ToString()] = nowrid;
					sb.Append("<Resource>");
					sb.Append("<UID>" + nowrid + "</UID>");
					sb.Append("<Type>" + resource["Type"] + "</Type>");
					sb.Append("<Name>" + ToCDATAString(resource["Name"]) + "</Name>");
					sb.Append("</Resource>");
			}
			sb.Append("</Resources>");
			
			// 判断是否存在单独的分配定义  ( 最终用途 Assignments)
			ArrayList EAssignments = (ArrayList)hs["Assignments"];
			// Top-level assignments still name tasks by original UID. Each is mapped through
			// taskHashtable and rewritten in place to the new UID, so every TaskUID here must be
			// an original task UID.
			if (EAssignments == null) EAssignments = new ArrayList();//初始化为空数组
			if (EAssignments != null)
			{
				foreach (Hashtable EAssignment in EAssignments) //分派存储Assignments
				{
					Hashtable task = (Hashtable)taskHashtable[EAssignment["TaskUID"].ToString()];//对应task UID
					EAssignment["TaskUID"] = task["UID"];//真正任务UID
				}
				Assignments.AddRange(EAssignments);
			}
			// 具体的分配定义
			sb.Append("<Assignments>");
			int assignmentUID = 1;
			// Task-level assignments come first in task order, followed by top-level ones in list
			// order.
			foreach (object o in Assignments)
			{
                Hashtable Assignment = (Hashtable)o;  //object转换到Hashtable

                Hashtable task = (Hashtable)taskUIDHashtable[Assignment["TaskUID"]];//具体任务
                
				// Assignments whose TaskUID matches no renumbered task are skipped without using
				// up a UID, so assignment UIDs stay 1..n over the ones written.
				if (task == null) continue;
				
				
				string rRID = Assignment["ResourceUID"].ToString();//资源真实ID
				// Resource UIDs are mapped to their new numbers where known and otherwise written
				// as given. With resources 7 and 9 renumbered to 1 and 2, ResourceUID 9 becomes 2,
				// while -65535 stays -65535.
				string ridStr = rid[rRID] != null ? rid[rRID].ToString() : rRID;
				sb.Append("<Assignment>");
				sb.Append("<UID>" + assignmentUID + "</UID>");
				sb.Append("<TaskUID>" + Assignment["TaskUID"] + "</TaskUID>");
				sb.Append("<ResourceUID>" + ridStr + "</ResourceUID>");
				sb.Append("<Start>" + ToDateTimeString(task["Start"]) + "</Start>");
				sb.Append("<Finish>" + ToDateTimeString(task["Finish"]) + "</Finish>");
				// Remaining work and the single timephased entry both repeat the task's span and
				// its Duration in whole hours, rounded as for the task. A missing Duration
				// converts to 0, giving PT0H0M0S.
				sb.Append("<RemainingWork>PT" + Convert.ToInt32(task["Duration"]) + "H0M0S</RemainingWork>");
				sb.Append("<TimephasedData>");
				sb.Append("<Type>1</Type>");
				sb.Append("<UID>" + assignmentUID + "</UID>");
				sb.Append("<Start>" + ToDateTimeString(task["Start"]) + "</Start>");
				sb.Append("<Finish>" + ToDateTimeString(task["Finish"]) + "</Finish>");
				sb.Append("<Unit>1</Unit>");
				sb.Append("<Value>PT" + Convert.ToInt32(task["Duration"]) + "H0M0S</Value>");
				sb.Append("</TimephasedData>");
				sb.Append("</Assignment>");
				assignmentUID++;
			}
			
			sb.Append("</Assignments>");
			sb.Append("</Project>");
			
			return sb.ToString();
			
		}

		
		public static void ToXMLFile(string filePath, Hashtable hs)
		{
			// Creates or overwrites the file in UTF-8 with a byte order mark. The file is opened
			// and truncated before ToXML runs, so if ToXML throws, the file is left empty.
			using (StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
			{
				// WriteLine adds a line terminator after the document.
				sw.WriteLine(ToXML(hs));
			}
		}
	}
}

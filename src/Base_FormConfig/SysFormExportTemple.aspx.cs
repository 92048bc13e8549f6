/*
 * Looks up, checks and uploads a form's Excel template, keyed by the iFormID, isDetail and
 * tableName request values. A plain request with no otype shows the stored template name, read
 * from the main bill row or, when isDetail is "1", from the matching child-table row. With
 * otype=checkExists, the page instead returns a serialized requestResult saying whether a file of
 * that name is already on disk and which other form or child table uses it. Button1_Click saves
 * the posted .xls or .xlsx file into the same folder and writes its name into the row Page_Load
 * reads.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using sysBaseDAL.common;
using sysBaseRequestResult;
using System.Configuration;
using Newtonsoft.Json;
using System.Data;

public class Base_FormConfig_SysFormExportTemple : System.Web.UI.Page
{
    protected Label Label1;
    protected FileUpload FileUpload1;
    protected Button Button1;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    /// <summary>
    /// Doubles each single quote so the value can sit inside a quoted SQL literal and turns null
    /// into an empty string, e.g. O'Brien becomes O''Brien.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? "" : value.Replace("'", "''");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // An empty or absent otype means a normal page display; any other otype value besides
        // "checkExists" does nothing here.
        string otype = Request.QueryString["otype"] == null ? "" : Request.QueryString["otype"].ToString();
        if (otype == "")
        {
            string iFormID = Request.QueryString["iFormID"] == null ? "" : Request.QueryString["iFormID"].ToString();
            bool isDetail = Request.QueryString["isDetail"] == "1";
            string tableName = Request.QueryString["tableName"] == null ? "" : Request.QueryString["tableName"].ToString();
            if (iFormID != "")
            {
                string connection = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;
                sqlHelper sql = new sqlHelper(connection);
                DataTable dt;
                // bscDataBill holds one template per form and bscChildTables one per form and
                // child table, so tableName only matters when isDetail is "1".
                if (!isDetail)
                {
                    dt = sql.getTableData("select sExcelTemplate from bscDataBill where iFormID='" + SqlText(iFormID) + "'");
                }
                else
                {
                    dt = sql.getTableData("select sExcelTemplate from bscChildTables where iFormid='" + SqlText(iFormID) + "' and sTableName='" + SqlText(tableName) + "'");
                }
                // With no row, a message asking the user to save first is written instead of
                // filling the label; an empty sExcelTemplate shows placeholder text.
                if(dt.Rows.Count > 0)
                { 
                    Label1.Text = dt.Rows[0]["sExcelTemplate"].ToString() == "" ? "尚未上传模板" : dt.Rows[0]["sExcelTemplate"].ToString();
                }
                else
                {
                    Response.Write("请保存后再进入此页面！");
                }
            }
        }
        else if(otype == "checkExists")
        {
            // success stays true only while no file of this name is found on disk, so true means
            // the name is free.
            requestResult rr = new requestResult();
            rr.success = true;
            string filename = Request.Params["filename"] == null ? "" : Request.Params["filename"].ToString();
            if(filename !="")
            {
                string physicalPath = Server.MapPath("../FileUpload/Files/Excel/ExcelTemplate/"+filename);//虚拟路径转物理路径
                if (System.IO.File.Exists(physicalPath))
                {
                    string connection = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;
                    string iFormID = Request.Params["iFormID"] == null ? "" : Request.Params["iFormID"].ToString();
                    string tableName = Request.Params["tableName"] == null ? "" : Request.Params["tableName"].ToString();
                    sqlHelper sql = new sqlHelper(connection);
                    // Searches main forms other than the current one for this file name; only the
                    // first match is reported.
                    DataTable dt = sql.getTableData("select sBillType,iFormID from bscDataBill where sExcelTemplate='" + SqlText(filename) + "' and iFormID<>'" +SqlText(iFormID)+"'");
                    if (dt.Rows.Count > 0)
                    {
                        rr.message = "表单【" + dt.Rows[0]["sBillType"].ToString() + "】表单号【" + dt.Rows[0]["iFormID"].ToString()+ "】";
                    }
                    else
                    {
                        // Runs only when no main form matched. Both the form ID and the table name
                        // must differ from the current ones, so a child table with the same name
                        // on another form is not reported.
                        dt = sql.getTableData("select a.sBillType,a.iFormID,b.sTableName from bscDataBill as a,bscChildTables as b where a.iFormid=b.iFormid and b.sExcelTemplate='" + SqlText(filename) + "' and a.iFormID<>'" + SqlText(iFormID) + "' and sTableName<>'"+SqlText(tableName)+"'");
                        if (dt.Rows.Count > 0)
                        {
                            rr.message = "表单【"+ dt.Rows[0]["sBillType"].ToString() + "】表单号【"+ dt.Rows[0]["iFormID"].ToString()
                                + "】子表【" + dt.Rows[0]["sTableName"].ToString() + "】";
                        }
                    }
                    // Set whenever the file exists, even if neither query matched, in which case
                    // message is left unset.
                    rr.success = false;
                }
                // Clear drops earlier output and End stops the request so no page markup follows
                // the JSON; an empty filename skips this and the page renders normally.
                Response.Clear();
                Response.ContentType = "text/plain";
                Response.Write(JsonConvert.SerializeObject(rr));
                Response.End();
            }
        }
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        string path= Server.MapPath("../FileUpload/Files/Excel/ExcelTemplate");
        if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            // Lower-casing makes the check case-insensitive, e.g. "Book.XLSX" passes as ".xlsx";
            // flag becomes 1 on the first match and stays 0 otherwise.
            string fileExtension = System.IO.Path.GetExtension(FileUpload1.FileName).ToLower();
            //判断扩展名
            string[] allowExtension = { ".xls", ".xlsx" };
            int flag = 0;
            for (int i = 0; i < allowExtension.Length; i++)
            {
                if (fileExtension == allowExtension[i])
                {
                    flag++;
                    break;
                }
            }
            if (flag == 0)
            {
                ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"文件格式不正确！\");</script>");
                return;
            }
            //保存文件
            try
            {
                // The file is written before any database work, so a failed update still leaves it
                // on disk.
                FileUpload1.SaveAs(path + "//" + FileUpload1.FileName);//保存表单模版
                string iFormID = Request.QueryString["iFormID"] == null ? "" : Request.QueryString["iFormID"].ToString();
                bool isDetail = Request.QueryString["isDetail"] == "1";
                string tableName = Request.QueryString["tableName"] == null ? "" : Request.QueryString["tableName"].ToString();
                // Without an iFormID the file is saved but no row is updated and no alert is
                // shown.
                if (iFormID != "")
                {
                    string connection = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;
                    sqlHelper sql = new sqlHelper(connection);
                    try
                    {
                        if (!isDetail)
                        {
                            sql.commExec("update bscDataBill set sExcelTemplate='" + SqlText(FileUpload1.FileName) + "' where iFormID='" + SqlText(iFormID) + "'");
                        }
                        else
                        {
                            sql.commExec("update bscChildTables set sExcelTemplate='" + SqlText(FileUpload1.FileName) + "' where iFormid='" + SqlText(iFormID) + "' and sTableName='" + SqlText(tableName) + "' ");
                        }
                        // Reached only when the update call returns without throwing.
                        Label1.Text = FileUpload1.FileName;
                        ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert('上传成功！')</script>");
                        
                    }
                    catch (Exception error)
                    {
                        // Line breaks are replaced so the message stays on one line inside the
                        // script's quoted string.
                        string ex = error.Message.Replace("\r\n", " ").Replace("\n", " ");
                        ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"更新数据库时出错：" + ex + "\")</script>");
                    }
                }
            }
            catch (Exception error)
            {
                string ex = error.Message.Replace("\r\n", " ").Replace("\n", " ");
                ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"上传文件时出错：" + ex + "\")</script>");
            }
    }
}

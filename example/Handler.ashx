<%@ WebHandler Language="C#" Class="Handler" %>
using System;
using System.IO;
using System.Web;
using System.Configuration;
using belverex.DNN.Modules.Form.Business;

// The host's calls of the module's IPortable and IUpgradeable:
//   GET  Handler.ashx?action=export&mid=M            the module's export
//   POST Handler.ashx?action=import&mid=M[&version=V] imports the posted export (V: the version it was
//                                                     made with, else the module's version)
//   POST Handler.ashx?action=upgrade&version=V        runs the module's upgrade to V
public class Handler : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        var controller = new FormSubmissionController();
        string action = context.Request.QueryString["action"];
        string version = context.Request.QueryString["version"] ?? ConfigurationManager.AppSettings["ModuleVersion"];
        context.Response.ContentType = "text/plain";
        if (action == "export")
        {
            context.Response.ContentType = "text/xml";
            context.Response.Write(controller.ExportModule(Convert.ToInt32(context.Request.QueryString["mid"])));
        }
        else if (action == "import" && context.Request.HttpMethod == "POST")
        {
            string content = new StreamReader(context.Request.InputStream).ReadToEnd();
            controller.ImportModule(Convert.ToInt32(context.Request.QueryString["mid"]), content, version, -1);
            context.Response.Write("Imported");
        }
        else if (action == "upgrade" && context.Request.HttpMethod == "POST")
        {
            context.Response.Write(controller.UpgradeModule(version));
        }
        else
        {
            context.Response.StatusCode = 400;
        }
    }
}

/*
 * After installation, grants a Windows account rights on the application's data files and paper
 * folder under the install root, then may run aspnet_regiis, writing progress to a log beside the
 * assembly. OnAfterInstall picks the account from the OS version string, calls addpathPower once
 * per path, then checks the IIS executable's version. Each phase has its own try/catch, so a
 * failure while setting rights is logged and the registration phase still runs; the log is flushed
 * and closed before the base handler is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ShitiInstallNew
{
    [RunInstaller(true)]
    public class InstallerHelper : Installer
    {
        private System.ComponentModel.IContainer components;

        public InstallerHelper()
        {
            InitializeComponent();            
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            System.Reflection.Assembly execu = System.Reflection.Assembly.GetExecutingAssembly();
            // The log goes into the assembly's own folder: for C:\App\bin\Setup.dll it is
            // C:\App\bin\Install.log.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(execu.Location.Remove(execu.Location.LastIndexOf("\\"))+ "\\Install.log");
            // The install root is everything before "\bin", so C:\App\bin\Setup.dll gives C:\App;
            // with no "\bin" the index is -1, and the Remove calls below throw into the first
            // catch.
            int index = execu.Location.LastIndexOf("\\bin");
            string winuserName="";
            try
            {
                // The checks are separate ifs, so a later match overwrites an earlier one; if none
                // match, the account name stays empty.
                string osversion = System.Environment.OSVersion.VersionString;
                if (osversion.ToLower().Contains("nt 5.1")) {
                    winuserName = "ASPNET";
                }
                if (osversion.ToLower().Contains("nt 5.2"))
                {
                    winuserName = "IIS_WPG";
                }
                if (osversion.ToLower().Contains("nt 6")) {
                    winuserName = "IIS_IUSRS";
                }
                sw.WriteLine("set file and folder fullcontrol...user name:" + winuserName);
                addpathPower(execu.Location.Remove(index) + "\\App_Data\\Aspnetdb.sdf", winuserName, "FullControl");
                addpathPower(execu.Location.Remove(index) + "\\App_Data\\shiti.sdf", winuserName, "FullControl");
                addpathPower(execu.Location.Remove(index) + "\\App_Data\\ShiTiInfo.xml", winuserName, "FullControl");
                addpathPower(execu.Location.Remove(index) + "\\Word\\ShiJuan", winuserName, "FullControl");
                sw.WriteLine("fullcontrol ok!");
                
            }
            catch (Exception ex)
            {
                sw.WriteLine("set fullcontorl error msg:" + ex.Message);
            }
            try
            {                
                System.Diagnostics.FileVersionInfo FVI = System.Diagnostics.FileVersionInfo.GetVersionInfo(Environment.SystemDirectory + "\\inetsrv\\inetinfo.exe");
                // Registration runs only when the file version is empty or does not start with "5.":
                // "6.0.6000" and "7.5.7600" run it, "5.1.2600" skips it.
                if (string.IsNullOrEmpty(FVI.FileVersion) || !FVI.FileVersion.StartsWith("5.")) {
                    // "IIS_WPG" is set only by the "nt 5.2" branch, so only that case gets "-r
                    // -enable"; every other case gets "-i".
                    string arguments = winuserName == "IIS_WPG" ? "-r -enable" : "-i";
                    sw.WriteLine("run aspnet_regiis " + arguments + "...start:" + DateTime.Now.ToLongTimeString());
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.WorkingDirectory = "C:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\";
                    process.StartInfo.FileName = "aspnet_regiis.exe";
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.Start();
                    // Waiting keeps the end time in the log accurate and holds back the base call
                    // until the tool exits.
                    process.WaitForExit();
                    sw.WriteLine("run finished! end:" + DateTime.Now.ToLongTimeString());
                }
            }
            catch (Exception ex)
            {
                sw.WriteLine("aspnet_regiis.exe error:" + ex.Message);
            }
            sw.Flush();
            sw.Close();
            base.OnAfterInstall(savedState);

        }

        /// <summary>
        /// Clears a read-only flag by replacing all attributes with Normal, makes the current user
        /// the owner, then adds one Allow rule for the account. The power strings are matched
        /// exactly, and an unknown one adds no rule, though the owner change is still saved. The
        /// rule is added alongside existing rules rather than replacing them.
        /// </summary>
        public void addpathPower(string pathname, string username,string power)
        {
            System.IO.DirectoryInfo DirInfo = new System.IO.DirectoryInfo(pathname);
            if ((DirInfo.Attributes & System.IO.FileAttributes.ReadOnly) != 0)
                DirInfo.Attributes = System.IO.FileAttributes.Normal; //判断该目录是否只读规则
            System.Security.AccessControl.DirectorySecurity s = DirInfo.GetAccessControl();//获得目录的安全性设置对象
            System.Security.Principal.NTAccount account = new System.Security.Principal.NTAccount(Environment.UserName);
            //创建一个用户对象，为当前环境用户
            s.SetOwner(account);//设置目录的新的拥有者
            switch (power)
            {
                case "FullControl":
                    s.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(username, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                    break;
                case "ReadOnly":
                    s.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(username, System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.AccessControlType.Allow));
                    break;
                case "Write":
                    s.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(username, System.Security.AccessControl.FileSystemRights.Write, System.Security.AccessControl.AccessControlType.Allow));
                    break;
                case "Modify":
                    s.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(username, System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
                    break;
                default:
                    break;
            }
            //添加新的访问控制规则
            
            DirInfo.SetAccessControl(s);//保存目录的安全性设置
        }

        /// <summary>
        /// Disposes the container made in InitializeComponent; the null check covers disposal
        /// before it was created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}

/*
 * Unpacks every embedded resource of its own assembly into a folder and then starts setup.exe from
 * there with the command-line arguments rebuilt. The folder is a new GUID-named temp folder, or
 * one built from an output switch. Arguments that start with "-" pass through bare and all others
 * are quoted. Of the cablib resources, the one matching the process bitness is written as
 * CabLib.dll.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Text;
using System.Reflection;
using System.IO;

namespace Galvelia.SharePoint.Setup.SFX
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            String outputPath = null;

            String param = null;
            if (args != null && args.Length > 0)
            {
                StringBuilder sb = new StringBuilder(String.Empty);

                foreach (String arg in args)
                {
                    // Values, and switches written with "/", are wrapped in quotes, so the args
                    // "/output" and "C:\x" become "\"/output\" \"C:\\x\"", which the regex below
                    // accepts.
                    if (arg.StartsWith("-"))
                        sb.AppendFormat(" {0}", arg);
                    else
                        sb.AppendFormat(" \"{0}\"", arg);
                }

                param = sb.ToString().Trim();

                // override output path; the switch in "/" form arrives quoted like a value
                Regex reOutput = new Regex(@"((?:\""\/output\""|[\/\-]output)\s+\"")([^\""]*)(\"")", RegexOptions.IgnoreCase);
                if (reOutput.IsMatch(param))
                {
                    // The folder is the given path plus this executable's name without extension,
                    // so C:\x and Pkg.exe give C:\x\Pkg.
                    outputPath =
                        Path.Combine(reOutput.Match(param).Groups[2].Value,
                            Path.GetFileNameWithoutExtension(Application.ExecutablePath));

                    // Puts the combined folder back into the arguments for setup.exe; "$" is
                    // doubled so it stays literal, and ${1} keeps the group number from merging
                    // with a leading digit in the path.
                    param =
                        reOutput.Replace(param,
                            String.Format("${{1}}{0}$3", outputPath.Replace("$", "$$")));
                }




            }

            String sfxPath = outputPath;
            if (outputPath == null)
                // Create Temp Path
                sfxPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());

            // Deletes an existing folder with its contents, so files from an earlier run do not
            // remain.
            if (Directory.Exists(sfxPath))
                Directory.Delete(sfxPath, true);

            Directory.CreateDirectory(sfxPath);

            // copy resource

            foreach (String res in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(res))
                {
                    byte[] buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, Convert.ToInt32(stream.Length));
                    // Resources other than cablib are written under their manifest name as the
                    // file name.
                    String targetPath = null;
                    if (Regex.IsMatch(res, @"cablib(\d+)\.dll", RegexOptions.IgnoreCase))
                    {
                        Int32 version = Convert.ToInt32(Regex.Match(res, @"cablib(\d+)\.dll", RegexOptions.IgnoreCase).Groups[1].Value);
                        // A 64-bit process skips cablib32 and a 32-bit process skips cablib64.
                        if (IntPtr.Size == 8 && version == 32)
                            continue;
                        if (IntPtr.Size == 4 && version == 64)
                            continue;
                        targetPath = Path.Combine(sfxPath, "CabLib.dll");
                    }
                    else
                        targetPath = Path.Combine(sfxPath, res);

                    using (FileStream fs = File.Create(targetPath))
                    {
                        fs.Write(buffer, 0, buffer.Length);
                    }
                }
            }


            // Disposing right away releases only the handle, so this process ends without waiting
            // for setup.exe.
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(Path.Combine(sfxPath, "setup.exe"))
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    Arguments = param
                }))
            {
            }
        }
    }
}

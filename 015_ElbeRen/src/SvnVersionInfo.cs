/*
 * Returns the working-copy revision by running svn.exe info two directories above the executable
 * and reading the line that starts with "Revision: ". It returns -1 when there is no output, no
 * such line, or the number does not parse.
 */
using System;
using System.Diagnostics;
using System.Security.Policy;

namespace ElbeRen
{
  public class SvnVersionInfo
  {
    static public int GetVersion()
    {      
      Process _svnProc = new Process();
      _svnProc.StartInfo.UseShellExecute           = false;
      _svnProc.StartInfo.RedirectStandardOutput    = true;
      _svnProc.StartInfo.FileName                  = "svn.exe";
      _svnProc.StartInfo.Arguments                 = "info";
      _svnProc.StartInfo.WorkingDirectory          = MessageHandler.GetExecutableDirectory()+@"\..\..";
      // With UseShellExecute false, Start throws if svn.exe cannot be found, so the -1 fallback
      // covers only output problems.
      _svnProc.Start();

      // read output and wait ...
      String outData = _svnProc.StandardOutput.ReadToEnd();
      // Reading all output before WaitForExit keeps the child from blocking on a full output pipe.
      _svnProc.WaitForExit();

      if (!String.IsNullOrEmpty(outData))
      {
        // Splitting on CRLF matches Windows line endings only.
        String[] temp = outData.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

        foreach (String s in temp) 
        {
          if (s.StartsWith("Revision: "))
          {
            String revision = s.Replace("Revision: ", "");
            revision = revision.Trim();
            int outsvnRev = -1;
            if (!int.TryParse(revision, out outsvnRev))
            {
              break;
            }
            return outsvnRev;
          }
        }
      }
      return -1;
    }
  }
}

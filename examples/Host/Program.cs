// The host's part, and no more: start the module from its own folder, hand it each image file named on the command
// line as a frame of position 1, print the defects it reports, and release it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using HalconDotNet;
using Sense.Algorithm.Silicon;

string[] files = args.Select(Path.GetFullPath).ToArray();
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
if (!BLL.InitBLL(out string msg, out List<int> ids, out List<int> priority, false, true))
{
    Console.WriteLine("InitBLL failed: " + msg);
    return 1;
}
var done = new CountdownEvent(files.Length);
BLL.CWP.ImageProcDoneEvent += (bigIndex, posIndex, title, result) =>
{
    Console.WriteLine($"frame {bigIndex} (pos {posIndex}, {title}): {result.DefectLst.Count} defect(s)");
    foreach (DefectResult d in result.DefectLst)
        Console.WriteLine($"  id {d.DefectId} {d.Desc}: box ({d.Row1},{d.Column1})-({d.Row2},{d.Column2}), area {d.Area}, global ({d.GlobalRow1},{d.GlobalColumn1})-({d.GlobalRow2},{d.GlobalColumn2})");
    done.Signal();
};
for (int i = 0; i < files.Length; i++)
{
    HImage image = new HImage();
    image.ReadImage(files[i]);
    IntPtr pixels = image.GetImagePointer1(out string type, out int width, out int height);
    byte[] frame = new byte[width * height];
    Marshal.Copy(pixels, frame, 0, frame.Length);
    image.Dispose();
    BLL.CWP.AddProcImages(i + 1, 1, "demo", new List<byte[]> { frame });
}
bool all = done.Wait(TimeSpan.FromSeconds(60));
BLL.Release();
return all ? 0 : 2;

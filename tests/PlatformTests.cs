/*
 * Tests the module's online settings against a file-backed platform store: platform_store.xml
 * holds configurations, materials and templates, and platform_store/<material>/<station>/ holds
 * the files. Setup rebuilds the local folder through TestEnv.Setup, wipes the store and rewrites
 * its XML. The tests then call AppCfg's ReadCfg, SaveCfg, CommitAll and LoadData, or start an
 * Engine. They check the local product folders, the store's files and the upload tags. Clean runs
 * both before each test and in Dispose, so a test never sees another test's blobs, tags or
 * folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sense.Algorithm.Silicon;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    /// <summary>Online settings, save and commit, against the platform stand-in's store (platform_store.xml and platform_store/).</summary>
    public class PlatformTests : IDisposable
    {
        /// <summary>
        /// Blob files live at platform_store/&lt;material&gt;/&lt;station&gt;/&lt;name&gt;. An
        /// empty station puts a file directly under the material's folder.
        /// </summary>
        static readonly string Blobs = Path.Combine(TestEnv.Dir, "platform_store");
        /// <summary>
        /// On Windows the drive-rooted second argument makes Path.Combine return
        /// "D:/Project/config" itself, ignoring the test folder. On other systems the path is not
        /// rooted, so it ends up under the test folder.
        /// </summary>
        static readonly string LoadDataDir = Path.Combine(TestEnv.Dir, "D:/Project/config");

        /// <summary>
        /// With materials false the &lt;Materials&gt; block is left out, which the no-material-list
        /// test relies on. M-A has rows for station Pos1 and points at template T1. M-B has only
        /// material-level rows and no template.
        /// </summary>
        static string StoreXml(bool materials = true) => $@"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformStore>
  <Configurations>
    <Configuration Object=""AlgorithmGeneralParam""><Param Name=""led_type"" Value=""1""/><Param Name=""proc_thread_count"" Value=""3""/><Param Name=""save_disk"" Value=""E:""/><Param Name=""center_x"" Value=""12.5""/></Configuration>
    <Configuration Object=""M-A"" Station=""Pos1""><Param Name=""image_channels"" Value=""1""/><Param Name=""shm_image_size"" Value=""(480,640,1)""/><Param Name=""img_size"" Value=""(100,120)""/></Configuration>
    <Configuration Object=""M-B""><Param Name=""image_channels"" Value=""1""/><Param Name=""shm_image_size"" Value=""(600,800,1)""/></Configuration>
  </Configurations>
  {(materials ? @"<Materials>
    <Material Id=""M-A"" Name=""Wafer A"" Template=""T1""><Param Name=""AiId"" Value=""1""/></Material>
    <Material Id=""M-B"" Name=""Wafer B""><Param Name=""AiId"" Value=""2""/></Material>
  </Materials>" : "")}
  <Templates>
    <Template Id=""T1""><Item No=""0"" Name=""OK"" Color=""#00FF00""/><Item No=""1"" Name=""脏污"" Color=""#00CC00"" Report=""11""/><Item No=""2"" Name=""崩边"" Color=""#FF0000"" Report=""12""/></Template>
  </Templates>
</PlatformStore>";

        /// <summary>Local settings and product folders (TestEnv), an empty blob store and the store's data file.</summary>
        static void Setup(bool materials = true, bool products = false, params string[] local)
        {
            // TestEnv.Setup deletes the numbered product folders and writes one local product per
            // string in local.
            TestEnv.Setup(local);
            Clean();
            File.WriteAllText(Path.Combine(TestEnv.Dir, "platform_store.xml"), StoreXml(materials));
            if (!products) return;
            // product.xml goes under each material with an empty station. An online read downloads
            // it into the folder named by the material's AiId.
            PutBlob("M-A", "", "product.xml", Encoding.UTF8.GetBytes(TestEnv.Product("A", TestEnv.Dark)));
            PutBlob("M-B", "", "product.xml", Encoding.UTF8.GetBytes(TestEnv.Product("B", TestEnv.Dark)));
        }

        static void Clean()
        {
            // Tags is a static dictionary, so it must be cleared for the tag assertions to see
            // only this test's uploads.
            Sense.Socket.AOIClient.PlatformSocketHandler.Tags.Clear();
            foreach (var d in new[] { Blobs, LoadDataDir, Path.Combine(TestEnv.Dir, "AlgorithmConfig") })
                if (Directory.Exists(d)) Directory.Delete(d, true);
        }

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test ends
        /// with a clean store.
        /// </summary>
        public void Dispose() => Clean();

        static string Blob(string material, string station, string name) => Path.Combine(Blobs, material, station, name);

        static void PutBlob(string material, string station, string name, byte[] bytes)
        {
            Directory.CreateDirectory(Path.Combine(Blobs, material, station));
            File.WriteAllBytes(Blob(material, station, name), bytes);
        }

        /// <summary>Puts a material first in the store's material list.</summary>
        static void AddMaterial(string xml)
        {
            string f = Path.Combine(TestEnv.Dir, "platform_store.xml");
            // Replace touches every "<Materials>", and the store writes only one. With materials:
            // false the text is absent and nothing is added.
            File.WriteAllText(f, File.ReadAllText(f).Replace("<Materials>", "<Materials>" + xml));
        }

        static void Write(string relPath, string text)
        {
            string f = Path.Combine(TestEnv.Dir, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, text);
        }

        static byte[] Tiff(byte background, byte inside)
        {
            // The image is a 64×48 8-bit gray frame. Rows 10–19 and columns 10–29, 200 pixels in
            // all, take the inside value, so the two byte arrays built from it differ.
            using var img = new Image<L8>(64, 48, new L8(background));
            for (int y = 10; y < 20; y++)
                for (int x = 10; x < 30; x++) img[x, y] = new L8(inside);
            using var ms = new MemoryStream();
            img.SaveAsTiff(ms, new TiffEncoder { BitsPerPixel = TiffBitsPerPixel.Bit8 });
            return ms.ToArray();
        }

        [Fact]
        public void OnlineReadTakesProductsAndValuesFromThePlatform()
        {
            Setup(products: true);
            AddMaterial(@"<Material Id=""M-C"" Name=""Wafer C""/>"); // no AiId: skipped
            PutBlob("M-C", "", "product.xml", Encoding.UTF8.GetBytes(TestEnv.Product("C", TestEnv.Dark)));
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, offline: false), msg);
            AppCfgInfo cfg = AppCfg.Cfg;
            // M-A has AiId 1, so its downloaded product.xml lands in folder "1".
            Assert.Contains("<name>A</name>", File.ReadAllText(Path.Combine(TestEnv.Dir, "1", "product.xml")));
            Assert.True(File.Exists(Path.Combine(TestEnv.Dir, "2", "product.xml")));
            // save_disk "E:" is expected back as "E".
            Assert.Equal((1, 3, "E", 12.5), (cfg.currrentProductID, cfg.procThreadCount, cfg.SaveDisk, cfg.CenterX));
            Assert.Equal(2, cfg.products.Count);
            ProductInfo a = cfg.GetProduct(1);
            Assert.Equal(("A", "M-A", "Wafer A"), (a.name, a.materialID, a.model));
            PositionInfo pos = a.GetPos(1);
            // shm_image_size (480,640,1) is read as height, width, channels, giving 640×480.
            // img_size (100,120) gives a wafer of width 100 and height 120.
            Assert.Equal((640, 480, 1, 1, 100, 120), (pos.ShmWidth, pos.ShmHeight, pos.ChannelCount, pos.ImageChannelCount, pos.WaferWidth, pos.WaferHeight));
            // NG classes follow the template: names, colours and report numbers; classes it lacks are dropped.
            Assert.Equal(new HashSet<string> { "OK", "脏污", "崩边" }, a.NGClasses.Select(c => c.DefectName).ToHashSet());
            // Item No 1 in T1 supplies colour #00CC00 and report 11.
            Assert.Equal(("#00CC00", "11"), (a.GetDefectByID(1).Color, a.GetDefectByID(1).ReportID));
            Assert.Equal("#FF0000", a.GetDefectByID(2).Color);
            // Without Pos1 rows, the material-level rows apply.
            Assert.Equal(800, cfg.GetProduct(2).GetPos(1).ShmWidth);

            // readAll: false reloads the set-up product only and makes it the current one.
            cfg.setProductID = 2;
            // Both folders are deleted, so only what this reload downloads will exist afterwards.
            Directory.Delete(Path.Combine(TestEnv.Dir, "1"), true);
            Directory.Delete(Path.Combine(TestEnv.Dir, "2"), true);
            Assert.True(AppCfg.Instance.ReadCfg(out msg, offline: false, readAll: false), msg);
            Assert.True(File.Exists(Path.Combine(TestEnv.Dir, "2", "product.xml")));
            Assert.False(Directory.Exists(Path.Combine(TestEnv.Dir, "1")));
            // Product 1 is not reloaded, so the same object is still held.
            Assert.Same(a, AppCfg.Cfg.GetProduct(1));
            Assert.Equal(2, AppCfg.Cfg.CurrProduct.id);

            // isHost: product.xml is read from AlgorithmConfig/<materialId>/ as it is, nothing is downloaded.
            Write("AlgorithmConfig/M-A/product.xml", TestEnv.Product("host A", TestEnv.Dark));
            Write("AlgorithmConfig/M-B/product.xml", TestEnv.Product("host B", TestEnv.Dark));
            Directory.Delete(Path.Combine(TestEnv.Dir, "2"), true);
            Assert.True(AppCfg.Instance.ReadCfg(out msg, offline: false, isHost: true), msg);
            Assert.Equal("host A", AppCfg.Cfg.GetProduct(1).name);
            Assert.Equal("host B", AppCfg.Cfg.GetProduct(2).name);
            // Folder 2 was deleted and is not recreated, which shows nothing was downloaded.
            Assert.False(Directory.Exists(Path.Combine(TestEnv.Dir, "2")));
        }

        [Fact]
        public void OnlineReadFailsWhenThePlatformHasNoMaterialList()
        {
            Setup(materials: false);
            Assert.False(AppCfg.Instance.ReadCfg(out string msg, offline: false));
            // The failure message names the missing element.
            Assert.Contains("<Materials>", msg);
        }

        [Fact]
        public void OnlineEngineStartLoadsFieldAndParticleFromThePlatform()
        {
            Setup(products: true);
            // Both payloads are distinct byte arrays, so the later equality checks prove an exact
            // copy was made.
            byte[] field = Tiff(200, 180), particle = Tiff(0, 255);
            PutBlob("M-A", "Pos1", "field_1.tiff", field);
            PutBlob("M-A", "Pos1", "particle.tif", particle);
            // The Engine constructor runs BLL.InitBLL online. The files are checked inside the
            // using block, before Dispose calls BLL.Release.
            using (new Engine(offline: false))
            {
                Assert.Equal(field, File.ReadAllBytes(Path.Combine(TestEnv.Dir, "1", "Pos1", "field_1.tiff")));
                Assert.Equal(particle, File.ReadAllBytes(Path.Combine(TestEnv.Dir, "1", "Pos1", "particle.tif")));
            }
        }

        [Fact]
        public void SaveWritesSettingsThatTheNextOfflineReadSees()
        {
            // Only local files are written here. Both reads are offline, so the platform store
            // plays no part.
            TestEnv.Setup(TestEnv.Product("A", TestEnv.Dark), TestEnv.Product("B", TestEnv.Dark));
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, offline: true));
            AppCfg.Cfg.procThreadCount = 5;
            AppCfg.Cfg.GetProduct(2).GetPos(1).MulRegions[0].AbsBlobDefect1.thresholdup = 77;
            // Without commit, SaveCfg only writes local settings, and the offline read at the next
            // step must see them.
            Assert.True(AppCfg.Instance.SaveCfg());
            Assert.True(AppCfg.Instance.ReadCfg(out msg, offline: true));
            Assert.Equal(5, AppCfg.Cfg.procThreadCount);
            Assert.Equal(77, AppCfg.Cfg.GetProduct(2).GetPos(1).MulRegions[0].AbsBlobDefect1.thresholdup);
        }

        [Fact]
        public void CommitUploadsTheSetUpProductAndItsChangedFiles()
        {
            Setup(products: true);
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, offline: false), msg);
            AppCfg.Cfg.setProductID = 1;
            Write("1/Pos1/a.shm", "kept");
            Write("1/Pos1/c.trt", "old");
            // a.shm is written before InitFileTime and never touched again, so it counts as
            // unchanged.
            AppCfg.Instance.InitFileTime();
            Write("1/Pos1/c.trt", "new");
            // The write time is pushed 5 s ahead so c.trt reads as newer than the recorded time,
            // even when file times are coarse.
            File.SetLastWriteTime(Path.Combine(TestEnv.Dir, "1/Pos1/c.trt"), DateTime.Now.AddSeconds(5));
            Write("1/Pos1/b.hobj", "added");
            AppCfg.Cfg.GetProduct(1).GetPos(1).MulRegions[0].AbsBlobDefect1.thresholdup = 77;

            Assert.True(AppCfg.Instance.SaveCfg(commit: true));
            Assert.Equal("new", File.ReadAllText(Blob("M-A", "Pos1", "c.trt")));
            Assert.True(File.Exists(Blob("M-A", "Pos1", "b.hobj")));
            Assert.False(File.Exists(Blob("M-A", "Pos1", "a.shm")));
            var tags = Sense.Socket.AOIClient.PlatformSocketHandler.Tags;
            // Each upload is tagged "<ext>/<ext>" under the key material/station/name.
            Assert.Equal(("trt/trt", "hobj/hobj"), (tags["M-A/Pos1/c.trt"], tags["M-A/Pos1/b.hobj"]));
            // M-B is not the set-up product. Its blob keeps the Setup text, which has no xmlName
            // element.
            Assert.DoesNotContain("xmlName", File.ReadAllText(Blob("M-B", "", "product.xml")));
            // commitAll also uploads unchanged files, so a.shm now reaches the store.
            Assert.True(AppCfg.Instance.SaveCfg(commit: true, commitAll: true));
            Assert.Equal("kept", File.ReadAllText(Blob("M-A", "Pos1", "a.shm")));
            Assert.Equal("shm/shm", tags["M-A/Pos1/a.shm"]);

            // Deleting folder 1 forces the next online read to download the committed product.xml,
            // which must carry the 77.
            Directory.Delete(Path.Combine(TestEnv.Dir, "1"), true);
            Assert.True(AppCfg.Instance.ReadCfg(out msg, offline: false), msg);
            Assert.Equal(77, AppCfg.Cfg.GetProduct(1).GetPos(1).MulRegions[0].AbsBlobDefect1.thresholdup);
        }

        [Fact]
        public void CommitAllUploadsEveryLocalProductFolder()
        {
            // The store has no product blobs here, so product.xml for B can only come from the
            // commit.
            Setup(true, false, TestEnv.Product("A", TestEnv.Dark), TestEnv.Product("B", TestEnv.Dark));
            Write("1/Pos1/x.tif", "region");
            Write("2/y.hobj", "model"); // a product without Pos folders: its files move into Pos1
            AddMaterial(@"<Material Id=""M-C"" Name=""Wafer C""><Param Name=""AiId"" Value=""3""/></Material>"); // no local folder: skipped
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, offline: true));
            Assert.True(AppCfg.Instance.CommitAll());
            Assert.Equal("region", File.ReadAllText(Blob("M-A", "Pos1", "x.tif")));
            Assert.Equal("tif/tif", Sense.Socket.AOIClient.PlatformSocketHandler.Tags["M-A/Pos1/x.tif"]);
            Assert.Equal("model", File.ReadAllText(Blob("M-B", "Pos1", "y.hobj")));
            // The moved file stays on disk under 2/Pos1.
            Assert.True(File.Exists(Path.Combine(TestEnv.Dir, "2", "Pos1", "y.hobj")));

            Directory.Delete(Path.Combine(TestEnv.Dir, "2"), true);
            Assert.True(AppCfg.Instance.ReadCfg(out msg, offline: false), msg);
            // The name "B" can only come from the uploaded product.xml, because folder 2 was
            // removed first.
            Assert.Equal("B", AppCfg.Cfg.GetProduct(2).name);
        }

        [Fact]
        public void LoadDataUploadsEachMaterialsFolder()
        {
            Setup(true, false, TestEnv.Product("A", TestEnv.Dark));
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, offline: true));
            // Folder "2" matches M-B's AiId. Each file's content is its own name, so every blob
            // can be matched to its source.
            foreach (var f in new[] { "m.hobj", "r.tif", "train.png", "product.xml", "e.trt" })
                Write(Path.Combine(LoadDataDir, "2", f), f);
            AppCfg.LoadData();
            foreach (var f in new[] { "m.hobj", "r.tif", "train.png", "product.xml", "e.trt" })
                Assert.Equal(f, File.ReadAllText(Blob("M-B", "", f)));
            // LoadDataDir has no folder "1", so nothing is uploaded for M-A.
            Assert.False(Directory.Exists(Path.Combine(Blobs, "M-A")));
        }
    }
}

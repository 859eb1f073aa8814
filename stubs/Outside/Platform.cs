// Stand-in for the platform SDK's socket client (Sense.Socket.AOIClient) and its messages (Sense.Client.Proto): an in-process store, no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Google.Protobuf;
using Sense.Client.Proto;

namespace Sense.Client.Proto
{
    public class BlobConfigurationBuf { public ByteString Content { get; set; } }
    public class ConfigurationBuf { public string ParamName { get; set; } public string ParamValue { get; set; } }
    public class MaterialTypeBuf { public string MaterialName { get; set; } public string MaterialId { get; set; } }
    public class MaterialParamBuf { public string ParamName { get; set; } public string ParamValue { get; set; } }
    public class NgTemplateBuf { public string TemplateId { get; set; } }
    public class NgTemplateItemBuf { public string ItemDisplayColor { get; set; } public string ItemName { get; set; } public int ItemNo { get; set; } public int ReportNum { get; set; } }
}

namespace Sense.Socket.AOIClient
{
    public class SocketConnection
    {
        volatile bool connected;
        public bool IsConnected { get => connected; internal set => connected = value; }
    }

    public class PlatformSocketClient
    {
        public static PlatformSocketClient Instance { get; } = new PlatformSocketClient();
        public SocketConnection Client { get; } = new SocketConnection();
        internal PlatformStore Store { get; private set; }
        /// <summary>Finds the store in the program's folder; requests wait for Start.</summary>
        public void Init(string clientName) { Client.IsConnected = false; Store = new PlatformStore(AppContext.BaseDirectory); }
        public void Start() { Client.IsConnected = Store != null; }
    }

    public class ResponseData<T>
    {
        public bool IsSuccess { get; set; }
        public List<T> Datas { get; set; } = new List<T>();
        public string ErrorMsg { get; set; } = "";
    }

    /// <summary>
    /// What the server holds: platform_store.xml in the program's folder (configurations, materials with their parameters,
    /// NG templates; read on every request) and the folder platform_store/&lt;materialId&gt;/[&lt;station&gt;/]&lt;name&gt; of files.
    /// </summary>
    sealed class PlatformStore
    {
        public const string DataFile = "platform_store.xml";
        readonly string dir;
        readonly object gate = new object();
        public PlatformStore(string dir) { this.dir = dir; }

        static string A(XElement e, string name) => (string)e.Attribute(name) ?? "";

        IEnumerable<XElement> Rows(string table, string row, string key, string value)
        {
            string file = Path.Combine(dir, DataFile);
            XElement root;
            lock (gate)
            {
                if (!File.Exists(file)) throw new InvalidOperationException(DataFile + " not found in " + dir);
                root = XDocument.Load(file).Root;
            }
            XElement t = root.Element(table) ?? throw new InvalidOperationException(DataFile + " has no <" + table + "> list");
            return t.Elements(row).Where(e => key == null || A(e, key) == (value ?? "")).ToList();
        }

        static List<(string, string)> Params(IEnumerable<XElement> rows) =>
            rows.SelectMany(r => r.Elements("Param")).Select(p => (A(p, "Name"), A(p, "Value"))).ToList();

        public List<ConfigurationBuf> Configurations(string obj, string station) =>
            Params(Rows("Configurations", "Configuration", "Object", obj).Where(c => A(c, "Station") == (station ?? "")))
                .Select(p => new ConfigurationBuf { ParamName = p.Item1, ParamValue = p.Item2 }).ToList();

        public List<MaterialTypeBuf> Materials() =>
            Rows("Materials", "Material", null, null).Select(m => new MaterialTypeBuf { MaterialId = A(m, "Id"), MaterialName = A(m, "Name") }).ToList();

        public List<MaterialParamBuf> MaterialParams(string id) =>
            Params(Rows("Materials", "Material", "Id", id)).Select(p => new MaterialParamBuf { ParamName = p.Item1, ParamValue = p.Item2 }).ToList();

        public List<NgTemplateBuf> TemplatesOf(string materialId) =>
            Rows("Materials", "Material", "Id", materialId).Select(m => A(m, "Template")).Where(t => t != "")
                .Select(t => new NgTemplateBuf { TemplateId = t }).ToList();

        public List<NgTemplateItemBuf> TemplateItems(string templateId) =>
            Rows("Templates", "Template", "Id", templateId).SelectMany(t => t.Elements("Item")).Select(i => new NgTemplateItemBuf
            {
                ItemNo = int.Parse(A(i, "No")), ItemName = A(i, "Name"), ItemDisplayColor = A(i, "Color"),
                ReportNum = A(i, "Report") == "" ? 0 : int.Parse(A(i, "Report"))
            }).ToList();

        string BlobPath(string materialId, string station, string name) => Path.Combine(dir, "platform_store", materialId, station ?? "", name);

        public List<BlobConfigurationBuf> GetBlob(string materialId, string station, string name)
        {
            string f = BlobPath(materialId, station, name);
            lock (gate)
                return File.Exists(f) ? new List<BlobConfigurationBuf> { new BlobConfigurationBuf { Content = ByteString.CopyFrom(File.ReadAllBytes(f)) } }
                                      : new List<BlobConfigurationBuf>();
        }

        public List<BlobConfigurationBuf> PutBlob(string materialId, string station, string name, byte[] content)
        {
            string f = BlobPath(materialId, station, name);
            lock (gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(f));
                File.WriteAllBytes(f, content ?? new byte[0]);
            }
            return new List<BlobConfigurationBuf> { new BlobConfigurationBuf { Content = ByteString.CopyFrom(content ?? new byte[0]) } };
        }
    }

    public static class PlatformSocketHandler
    {
        /// <summary>How long a request waits for the connection (Start).</summary>
        public static int milliseconds = 15000;

        static ResponseData<T> Ask<T>(PlatformSocketClient c, Func<PlatformStore, List<T>> query)
        {
            long until = Environment.TickCount64 + milliseconds;
            while (!c.Client.IsConnected && Environment.TickCount64 < until) Thread.Sleep(10);
            if (!c.Client.IsConnected) return new ResponseData<T> { ErrorMsg = "not connected to the platform" };
            try { return new ResponseData<T> { IsSuccess = true, Datas = query(c.Store) }; }
            catch (Exception e) { return new ResponseData<T> { ErrorMsg = e.Message }; }
        }

        public static ResponseData<ConfigurationBuf> GetConfigurationByObjValue(PlatformSocketClient c, string objValue, string subObj, bool flag) => Ask(c, s => s.Configurations(objValue, subObj));
        public static ResponseData<MaterialTypeBuf> GetAllMaterial(PlatformSocketClient c, bool flag) => Ask(c, s => s.Materials());
        public static ResponseData<MaterialParamBuf> GetMaterialParamByMaterialId(PlatformSocketClient c, string materialId, bool flag) => Ask(c, s => s.MaterialParams(materialId));
        public static ResponseData<BlobConfigurationBuf> GetBlobConfigByName(PlatformSocketClient c, string materialId, string fileName, string station) => Ask(c, s => s.GetBlob(materialId, station, fileName));
        public static ResponseData<NgTemplateBuf> GetNgTemplateByMaterialId(PlatformSocketClient c, string materialId, bool flag) => Ask(c, s => s.TemplatesOf(materialId));
        public static ResponseData<NgTemplateItemBuf> GetNgTemplateByTemplateId(PlatformSocketClient c, string templateId, bool flag) => Ask(c, s => s.TemplateItems(templateId));
        /// <summary>The type and category each file was last sent with, as "type/category" by "materialId/station/fileName".</summary>
        public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> Tags = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
        /// <summary>Adds or replaces the file (materialId, station, fileName) and notes its type and category in Tags.</summary>
        public static ResponseData<BlobConfigurationBuf> AddOrUpdateBlobConfig(PlatformSocketClient c, string fileName, string fileType, string materialId, string category, byte[] content, string station)
        {
            Tags[materialId + "/" + station + "/" + fileName] = fileType + "/" + category;
            return Ask(c, s => s.PutBlob(materialId, station, fileName, content));
        }
    }
}

// Stand-in for the platform SDK's socket client (Sense.Socket.AOIClient) and its messages (Sense.Client.Proto).
using System.Collections.Generic;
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
    public class SocketConnection { public bool IsConnected { get; internal set; } }

    public class PlatformSocketClient
    {
        public static PlatformSocketClient Instance { get; } = new PlatformSocketClient();
        public SocketConnection Client { get; } = new SocketConnection();
        public void Init(string clientName) { }
        public void Start() { Client.IsConnected = true; }
    }

    public class ResponseData<T>
    {
        public bool IsSuccess { get; set; }
        public List<T> Datas { get; set; } = new List<T>();
        public string ErrorMsg { get; set; } = "";
    }

    public static class PlatformSocketHandler
    {
        public static int milliseconds = 15000;
        static ResponseData<T> None<T>() => new ResponseData<T> { IsSuccess = false, ErrorMsg = "no platform store (issue 5)" };
        public static ResponseData<ConfigurationBuf> GetConfigurationByObjValue(PlatformSocketClient c, string objValue, string subObj, bool flag) => None<ConfigurationBuf>();
        public static ResponseData<MaterialTypeBuf> GetAllMaterial(PlatformSocketClient c, bool flag) => None<MaterialTypeBuf>();
        public static ResponseData<MaterialParamBuf> GetMaterialParamByMaterialId(PlatformSocketClient c, string materialId, bool flag) => None<MaterialParamBuf>();
        public static ResponseData<BlobConfigurationBuf> GetBlobConfigByName(PlatformSocketClient c, string materialId, string fileName, string station) => None<BlobConfigurationBuf>();
        public static ResponseData<NgTemplateBuf> GetNgTemplateByMaterialId(PlatformSocketClient c, string materialId, bool flag) => None<NgTemplateBuf>();
        public static ResponseData<NgTemplateItemBuf> GetNgTemplateByTemplateId(PlatformSocketClient c, string templateId, bool flag) => None<NgTemplateItemBuf>();
        public static ResponseData<BlobConfigurationBuf> AddOrUpdateBlobConfig(PlatformSocketClient c, string fileName, string fileType, string materialId, string category, byte[] content, string station) => None<BlobConfigurationBuf>();
    }
}

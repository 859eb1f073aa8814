/*
 * Holds the process-wide service objects in a singleton built when the type is first used. These
 * are a map of pie objects keyed by title, the GC timer, a SendCSV object, a registry of
 * ShareMemory slots, two shared-memory helpers, eight numbered save writers and one more
 * ImgFileWriter. The constructor only creates them; BLL.InitBLL starts the writers and the timer,
 * and BLL.Release stops them and closes both shared memories. The constructor is public, but every
 * static property reads the fields of the one static instance.
 */
using System.Collections.Generic;

using Sense.Client.Model;

namespace Sense.Algorithm.Silicon
{
    public class BaseSvr
    {
        #region 单例模式

        private static readonly BaseSvr instance = new BaseSvr();
        public static BaseSvr Instance => instance;
        public BaseSvr()
        {
            _cwpMaps = new Dictionary<string, CreateWaferPie>();

            _gC = new AppGC();
            _sc = new SendCSV();
            _shareList = new Dictionary<int, ShareMemory>();
            _smh1 = new ShareMemoryHelper();
            _smh2 = new ShareMemoryHelper();
            _saveThreads = new List<ImgFileWriter>();
            // The writers are named Save-1 through Save-8.
            for(int i=0;i< 8; i++)
            {
                ImgFileWriter imgFileWriter = new ImgFileWriter();
                imgFileWriter.Name = "Save-"+(i+1).ToString();
                _saveThreads.Add(imgFileWriter);
            }
            
            _iFW = new ImgFileWriter();
        }
        #endregion

        #region 公有的属性
        private ImgFileWriter _iFW;
        public static ImgFileWriter IFW
        {
            get { return instance._iFW; }
        }
       

        private List<ImgFileWriter> _saveThreads;
        public static List<ImgFileWriter> SaveThreads
        {
            get { return instance._saveThreads; }
        }
        private ShareMemoryHelper _smh1;
        public static ShareMemoryHelper SHM1
        {
            get { return BaseSvr.instance._smh1; }
        }

        private Dictionary<int, ShareMemory> _shareList;
        public static Dictionary<int, ShareMemory> ShareList
        {
            get { return BaseSvr.instance._shareList; }
        }
        private ShareMemoryHelper _smh2;
        public static ShareMemoryHelper SHM2
        {
            get { return BaseSvr.instance._smh2; }
        }

        private Dictionary<string, CreateWaferPie> _cwpMaps;

        /// <summary>
        /// Shared with BLL: RefreshCWP removes entries idle for over 200 seconds, and Release stops
        /// every entry.
        /// </summary>
        public static Dictionary<string, CreateWaferPie> CWPMaps
        {
            get { return BaseSvr.instance._cwpMaps; }
        }


        private AppGC _gC;
        
        public static AppGC GC
        {
            get { return BaseSvr.instance._gC; }
        }
        private SendCSV _sc;

        public static SendCSV SC
        {
            get { return BaseSvr.instance._sc; }
        }


        #endregion
    }
}

/*
 * Carries image and text items for the inspection code and holds helper routines around HALCON
 * images. NewImgItem keeps the metadata of one captured field of view and, through ReadHImage,
 * checks its shared-memory id against BaseSvr.ShareList. SharedTool impersonates network
 * credentials for the lifetime of a using block, and PingYinHelper turns Chinese text into pinyin
 * spellings. ImgProcUtil.SortMatchPlus takes template-match coordinates, builds a SmallInfo for
 * each, links neighbouring matches into grid groups by a breadth-first search and writes the
 * groups row by row into result.SmallsByRow. The other ImgProcUtil methods are standalone HALCON
 * helpers for channel splitting, mean grey value, rectangle corners and image conversion.
 */
using HalconDotNet;
using Microsoft.International.Converters.PinYinConverter;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// Plain holder of one text record: the data, its index string and its path, all set once by
    /// the constructor.
    /// </summary>
    public class TxtItem
    {
        public string Data;
        public string bigIndex;
        public string Path;

        public TxtItem(string data, string index, string path)
        {
            Data = data;
            bigIndex = index;
            Path = path;
        }
    }

    /// <summary>
    /// Metadata for one received image: its identity (title, index, light type), where its pixels
    /// live (shm_name, shm_length, receive_data) and the HImage built from them.
    /// </summary>
    public class NewImgItem : IDisposable
    {
        public string first_in_time; //当图片第一次进AOI进行时间记录
        public string title;
        public int index;

        public int light_type;

        public string csv_path;

        public string shm_name;

        public UInt32 shm_length;

        public string is_rotate;

        public int width;//硬件上传采集信息
        public int height;

        /// <summary>
        /// Set by ReadHImage in its finally block, so it becomes true whether the read found a
        /// share, found none or threw.
        /// </summary>
        public bool read_done;//读取完毕标志

        public int port;

        /// <summary>
        /// Owned by this item: Dispose disposes it and sets it to null.
        /// </summary>
        public HImage img { get; set; } = null;

        /// <summary>
        /// Raw received bytes, kept with receive_length and rec_index; Dispose clears only the
        /// array reference.
        /// </summary>
        public byte[] receive_data = null;

        public int receive_length=0;

        public int rec_index = 0;

        public NewImgItem()
        {
            this.first_in_time = "";
            this.title = "";
            this.index = 000;//当前视野
            this.light_type = 0;//当前光源   0表示可见光，1表示红外
            this.csv_path = "";
            this.shm_name = "";
            this.shm_length = 0;
            this.width = 0;//硬件上传采集信息
            this.height = 0;
            this.is_rotate = "";

            this.read_done = false;
            this.port = 0;
            this.img = null;
            this.receive_data = null;
            this.receive_length = 0;
            this.rec_index = 0;
        }
        /// <summary>
        /// A second call finds img already null, so only the buffer reference is cleared again.
        /// </summary>
        public void Dispose()
        {
            if (img != null)
            {
                img.Dispose();
                img = null;
            }
            receive_data = null;

        }

        /// <summary>
        /// Expects shm_name to be a five-character prefix followed by an integer share id; a
        /// shorter name or a non-numeric tail throws, is logged, and null is returned. When the id
        /// is a key of BaseSvr.ShareList a newly constructed HImage is returned, otherwise null.
        /// </summary>
        public HImage ReadHImage()
        {
            HImage image = null;
            try
            {
                int iFTLength = shm_name.Length;
                // Example: five prefix characters followed by "12" give idText "12" and share_id
                // 12.
                string idText = shm_name.Substring(5, shm_name.Length - 5);
                int share_id =  int.Parse( idText);
                if (BaseSvr.ShareList.ContainsKey(share_id))
                {
                    image = new HImage();
                    //命令内容：包含指令头+title+index+共享名称+分块起始位置+分块结束位置
                    string readcmd = "#|0|"+title+"|"+index.ToString()+"|" + shm_name + "|-1000|None|0";
                }
            }
            catch (Exception ex)
            {
                //读取失败或不可读
                AppLog.Error("Read ShareMemory Error,shm_name:" + shm_name+","+ex.ToString());
            }
            finally
            {
                read_done = true;
            }
            return image;
        }

        /// <summary>
        /// Impersonates a Windows account for as long as the instance lives: construct it in a
        /// using block, do the network access inside it, and Dispose returns the thread to its own
        /// identity.
        /// </summary>
        public class SharedTool : IDisposable
        {
            const int LOGON32_PROVIDER_DEFAULT = 0;
            /// <summary>
            /// LOGON32_LOGON_NEWCREDENTIALS makes the supplied credentials apply to outbound
            /// network connections, while local access keeps the caller's own identity.
            /// </summary>
            const int LOGON32_LOGON_NEWCREDENTIALS = 9;
            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern bool LogonUser(
            string pszUsername, string pszDomain,
            string pszPassword, int dwLogonType,
            int dwLogonProvider, ref IntPtr phToken);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            private static extern bool CloseHandle(IntPtr handle);

            [DllImport("Advapi32.DLL")]
            private static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

            [DllImport("Advapi32.DLL")]
            private static extern bool RevertToSelf();

            public SharedTool(string userName, string password, string address)
            {
                IntPtr token = IntPtr.Zero;
                // address is passed as the domain argument. If LogonUser fails, nothing is
                // impersonated and no error is raised, so later access runs under the current
                // identity.
                if (LogonUser(userName, address, password, LOGON32_LOGON_NEWCREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref token))
                {
                    ImpersonateLoggedOnUser(token);
                    // The token handle can be closed right after ImpersonateLoggedOnUser; the
                    // thread keeps the impersonation until RevertToSelf.
                    CloseHandle(token);
                }
            }
            bool disposed = false;
            /// <summary>
            /// disposed makes RevertToSelf run only once per instance; the disposing flag is not
            /// consulted.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    RevertToSelf();
                    this.disposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Converts Chinese characters to pinyin by combining NPinyin with the ChineseChar tables;
        /// both public methods return uppercase text.
        /// </summary>
        public class PingYinHelper
        {
            /// <summary>
            /// On .NET 6 the GB2312 code page comes from CodePagesEncodingProvider.Instance.
            /// </summary>
            private static Encoding gb2312 = CodePagesEncodingProvider.Instance.GetEncoding("GB2312");

            /// <summary>
            /// Appends the spelling of every character from GetSpell and uppercases the whole. An
            /// empty string returns string.Empty; a null string throws inside the try, is printed
            /// to the console and also yields string.Empty.
            /// </summary>
            public static string ConvertToAllSpell(string strChinese)
            {
                try
                {
                    if (strChinese.Length > 0)
                    {
                        StringBuilder pstrResult = new StringBuilder();

                        for (int i = 0; i < strChinese.Length; i++)
                        {
                            char chr = strChinese[i];
                            pstrResult.Append(GetSpell(chr));
                        }

                        return pstrResult.ToString().ToUpper();
                    } 
                }
                catch (Exception ex)
                {
                    Console.WriteLine("全拼转化出错！" + ex.Message);
                }
                return string.Empty;
            }

            /// <summary>
            /// Like ConvertToAllSpell but keeps only the first letter of each spelling. If any
            /// character's spelling is empty, indexing [0] throws and the whole call returns
            /// string.Empty after printing the error.
            /// </summary>
            public static string GetFirstSpell(string strChinese)
            {
                try
                {
                    if (strChinese.Length > 0)
                    {
                        System.Text.StringBuilder pstrResult = new StringBuilder();

                        for (int i = 0; i < strChinese.Length; i++)
                        {
                            char chr = strChinese[i];
                            pstrResult.Append(GetSpell(chr)[0]);
                        }

                        return pstrResult.ToString().ToUpper();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("首字母转化出错！" + ex.Message);
                }
                return string.Empty;
            }

            /// <summary>
            /// NPinyin is asked first. When its result still begins with a valid Chinese character,
            /// the first non-empty reading from ChineseChar is used with its last character (the
            /// tone number in those readings) removed, so "ZHONG1" becomes "ZHONG"; otherwise
            /// NPinyin's result is returned.
            /// </summary>
            private static string GetSpell(char chr)
            {
                string pinyin = NPinyin.Pinyin.GetPinyin(chr);
                bool isChinese = ChineseChar.IsValidChar(pinyin[0]);
                if (isChinese)
                {
                    ChineseChar chineseChar = new ChineseChar(pinyin[0]);
                    foreach (string s in chineseChar.Pinyins)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            return s.Remove(s.Length - 1, 1);
                        }
                    }
                }

                // Reached for non-Chinese results and for a Chinese character whose reading list
                // holds only empty entries.
                return NPinyin.Pinyin.GetPinyin(chr);
            }
        }
    }

    /// <summary>
    /// Stateless HALCON helpers; SortMatchPlus reads AppCfg.Cfg and writes into the ResultInfo
    /// passed by reference.
    /// </summary>
    public static class ImgProcUtil
    {
        /// <summary>
        /// Raw copy of size bytes between two unmanaged addresses; both ranges must hold at least
        /// size bytes, as nothing here checks them.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern long CopyMemory(IntPtr dest, IntPtr source, int size);

        /// <summary>
        /// Turns count match positions (parallel tuples Row, Col, Angle, Scor) into SmallInfo
        /// objects and groups them. Each pass of the outer while seeds a group with the first
        /// unplaced match at the grid centre and grows it breadth-first, placing neighbours one
        /// cell away according to their offset and direction. Each group's bounding box is cut from
        /// the grid and its rows are written to result.SmallsByRow, numbered from 1 across all
        /// groups.
        /// </summary>
        public static void SortMatchPlus(ProductInfo newProduct, HTuple Row, HTuple Col, HTuple Angle, HTuple Scor, ref ResultInfo result, ParamFile paramFile, bool isAngle = false)
        {
            try
            {
                List<SmallInfo> _smallList = new List<SmallInfo>();
                List<SortValue> sortValues = new List<SortValue>();
                List<System.Drawing.Point> cellQueue = new List<System.Drawing.Point>();
                int count = Row.TupleLength();
                // Scratch placement grid indexed [x, y]; seeds start at (499, 499), so a group can
                // spread about 499 cells each way.
                SortValue[,] grid = new SortValue[1000, 1000];
                List<int> removeIndexs = new List<int>();
                // One cropped SortValue rectangle per group, in the order the groups were found.
                List<SortValue[,]> sortValueList = new List<SortValue[,]>();

                for (int index = 0; index < count; index++)
                {
                    SmallInfo smallInfo = new SmallInfo();
                    smallInfo.Row = Row[index].D;
                    smallInfo.Column = Col[index].D;
                    smallInfo.Angle = Angle[index];
                    smallInfo.Score = Scor[index];
                    smallInfo.CurrProduct = newProduct;


                    // Cutouts are made only when images are shown or NG images are saved, and
                    // never when isAngle is set. Rect uses the wafer size, the crop uses the crop
                    // size, both centred on the match shifted by the position's RectOff values.
                    if ((AppCfg.Cfg.showMode || AppCfg.Cfg.save_ng) && !isAngle)
                    {
                        smallInfo.Rect = new HRegion();
                        smallInfo.Rect.Dispose();
                        smallInfo.Rect.GenRectangle2(smallInfo.Row + newProduct.GetPos(result.Pos).RectOffRow, smallInfo.Column + newProduct.GetPos(result.Pos).RectOffCol, 0, newProduct.GetPos(result.Pos).WaferWidth / 2, newProduct.GetPos(result.Pos).WaferHeight / 2);
                        HRegion RoiRegion = new HRegion();
                        RoiRegion.GenEmptyRegion();
                        RoiRegion.GenRectangle2(smallInfo.Row + newProduct.GetPos(result.Pos).RectOffRow, smallInfo.Column + newProduct.GetPos(result.Pos).RectOffCol, 0, newProduct.GetPos(result.Pos).CropWidth / 2, newProduct.GetPos(result.Pos).CropHeight / 2);
                        
                        // One entry per channel, null where result.Imgs has no image, so
                        // smallInfo.Imgs stays index-aligned with result.Imgs.
                        for (int i = 0; i < newProduct.GetPos(result.Pos).ChannelCount; i++)
                        {
                            if ((result.Imgs[i] != null))
                            {
                                // ReduceDomain followed by CropDomain gives a new image of just
                                // the crop rectangle; the intermediate reduced image is disposed
                                // at once.
                                HImage reduced = (result.Imgs[i]).ReduceDomain(RoiRegion);
                                smallInfo.Imgs.Add(reduced.CropDomain());
                                reduced.Dispose();
                            }
                            else
                            {
                                smallInfo.Imgs.Add(null);
                            }
                        }
                        RoiRegion.Dispose();
                    }
                    _smallList.Add(smallInfo);

                    // Keeps the match index so the SmallInfo can be found again in _smallList
                    // through CSI; row and column are truncated to int.
                    SortValue sortValue = new SortValue(0, 0, index, (int)smallInfo.Row, (int)smallInfo.Column);
                    sortValues.Add(sortValue);
                }


                if (count > 0)
                {
                    // Neighbour tests, with DistanceX = 100 for example: both axis distances must
                    // be under roundX = 130 (and roundY likewise), the horizontal offset must be
                    // within DisTorlerance = 20 of 100, -100 or 0, and the direction must be
                    // within 30 degrees of the expected angle.
                    int DistanceX = newProduct.GetPos(result.Pos).DistanceX;
                    int DistanceY = newProduct.GetPos(result.Pos).DistanceY;
                    double k = 0.3; // 误差30%
                    int roundX = (int)Math.Round(((float)DistanceX) * (1 + k));//扩大误差百分数
                    int roundY = (int)Math.Round(((float)DistanceY) * (1 + k));
                    float angleError = 30f;//角度误差
                    int DisTorlerance = (int)(DistanceX * 0.2);
                    int resultWidth = 80;
                    Point cell = default;
                    Point cellCenter = default;
                    Point candidatePos = default;


                    while ((sortValues.Count) > 0)
                    {
                        // Every group restarts its bounding box at the grid centre, where its seed
                        // is placed.
                        int minX = (Information.UBound(grid, 1) / 2);
                        int maxX = (Information.UBound(grid, 1) / 2);
                        int minY = (Information.UBound(grid, 2) / 2);
                        int maxY = (Information.UBound(grid, 2) / 2);

                        cell.X = minX;
                        cell.Y = minY;
                        cellQueue.Add(cell);
                        // The first remaining match seeds the group, so groups are found in the
                        // order of the match tuples.
                        grid[cell.X, cell.Y] = sortValues[0];
                        sortValues.RemoveAt(0);

                        // Breadth-first: cellQueue is a queue of filled cells whose neighbours are
                        // still to be searched.
                        do
                        {
                            cell = cellQueue[0];
                            if (grid[cell.X, cell.Y] == null)
                                continue;
                            SmallInfo cellSmall = _smallList[grid[cell.X, cell.Y].CSI];
                            cellCenter.X = (int)cellSmall.Column;
                            cellCenter.Y = (int)cellSmall.Row;

                            // The cell leaves the queue before its neighbours are searched, so a
                            // cell whose eight neighbours are already filled is simply dropped by
                            // the continue below.
                            cellQueue.RemoveAt(0);

                            // Counts occupied neighbours; once all 8 are taken, no further
                            // candidate can be placed around this cell.
                            int find8 = 0;

                            if (grid[cell.X, cell.Y - 1] != null)
                                find8 = find8 + 1;
                            if (grid[cell.X + 1, cell.Y - 1] != null)
                                find8 = find8 + 1;
                            if (grid[cell.X + 1, cell.Y] != null)
                                find8 = find8 + 1;
                            if (grid[cell.X + 1, cell.Y + 1] != null)
                                find8 = find8 + 1;
                            if (grid[cell.X, cell.Y + 1] != null)
                                find8 = find8 + 1;
                            if (grid[cell.X - 1, cell.Y + 1] != null)
                                find8 = find8 + 1;
                            if (grid[cell.X - 1, cell.Y] != null)
                                find8 = find8 + 1;
                            if (grid[cell.X - 1, cell.Y - 1] != null)
                                find8 = find8 + 1;

                            if ((find8 == 8))
                                continue;

                            // The loop runs over the count taken now; matches placed during it
                            // stay in sortValues until the removal below, so every index i stays
                            // valid.
                            int candidateCount = sortValues.Count;
                            for (int i = 0; i < candidateCount; i++)
                            {
                                SortValue sortValue = sortValues[i];
                                SmallInfo candidateSmall = _smallList[sortValue.CSI];
                                candidatePos.X = (int)candidateSmall.Column;
                                candidatePos.Y = (int)candidateSmall.Row;
                                double disX = Math.Abs(cellCenter.X - candidatePos.X);
                                double disY = Math.Abs(cellCenter.Y - candidatePos.Y);

                                // Box test first, then the horizontal offset chooses the column:
                                // cell.X - candidate.X near DistanceX means one column left (X-1),
                                // near -DistanceX one column right (X+1), near 0 the same column.
                                // The angle then chooses the row; angles grow counter-clockwise
                                // with 90 meaning the cell above (Y-1), so 135 and 225 are upper-
                                // and lower-left, 45 and 315 upper- and lower-right.
                                if (disX < roundX && disY < roundY)
                                {
                                    // Example with DistanceX 100: a candidate 98 px left and 3 px
                                    // lower gives |98 - 100| = 2 < 20 and an angle near 180, so it
                                    // is placed at (cell.X - 1, cell.Y).
                                    if (Math.Abs((cellCenter.X - candidatePos.X) - DistanceX) < DisTorlerance)
                                    {
                                        if (fnCompareByAngleOK(cellCenter, candidatePos, 180, angleError))
                                        {
                                            // 该位置已有小图时保留原小图，本小图留在sortValues中由后面的分组处理
                                            if (grid[cell.X - 1, cell.Y] != null) continue;
                                            // Only the index is recorded; removing from sortValues
                                            // now would shift the positions the loop still reads.
                                            removeIndexs.Add(i); //本次循环的(cellQueue(0))应从SortValues()中删除

                                            grid[cell.X - 1, cell.Y] = sortValue; //另外一个小图该放的位置
                                            // minX, maxX, minY and maxY grow with each placement
                                            // and later bound the rectangle cut from the grid.
                                            if (minX > (cell.X - 1)) minX = cell.X - 1;

                                            Point p = new Point(cell.X - 1, cell.Y);
                                            cellQueue.Add(p);


                                            // Counts the new neighbour so the loop can stop once
                                            // all eight cells around this one are full.
                                            find8 = find8 + 1; //另一个小图放好后find8+1
                                            if (find8 == 8)
                                                break;
                                        }
                                        else if (fnCompareByAngleOK(cellCenter, candidatePos, 225, angleError))
                                        {
                                            //同上
                                            if (grid[cell.X - 1, cell.Y + 1] != null) continue;
                                            removeIndexs.Add(i);

                                            grid[cell.X - 1, cell.Y + 1] = sortValue;
                                            if (minX > (cell.X - 1)) minX = cell.X - 1;
                                            if (maxY < (cell.Y + 1)) maxY = cell.Y + 1;

                                            Point p = new Point(cell.X - 1, cell.Y + 1);
                                            cellQueue.Add(p);

                                            find8 = find8 + 1;
                                            if (find8 == 8) break; //结束循环
                                        }
                                        else if (fnCompareByAngleOK(cellCenter, candidatePos, 135, angleError))
                                        {
                                            //同上
                                            if (grid[cell.X - 1, cell.Y - 1] != null) continue;
                                            removeIndexs.Add(i);

                                            grid[cell.X - 1, cell.Y - 1] = sortValue;
                                            if (minX > (cell.X - 1)) minX = cell.X - 1;
                                            if (minY > (cell.Y - 1)) minY = cell.Y - 1;

                                            Point p = new Point(cell.X - 1, cell.Y - 1);
                                            cellQueue.Add(p);

                                            find8 = find8 + 1;
                                            if (find8 == 8) break;
                                        }

                                    }
                                    else if (Math.Abs(cellCenter.X - candidatePos.X + DistanceX) < DisTorlerance)
                                    {
                                        if (fnCompareByAngleOK(cellCenter, candidatePos, 315, angleError))
                                        {
                                            //同上
                                            if (grid[cell.X + 1, cell.Y + 1] != null) continue;
                                            removeIndexs.Add(i);

                                            grid[cell.X + 1, cell.Y + 1] = sortValue;
                                            if (maxX < (cell.X + 1)) maxX = cell.X + 1;
                                            if (maxY < (cell.Y + 1)) maxY = cell.Y + 1;

                                            Point p = new Point(cell.X + 1, cell.Y + 1);
                                            cellQueue.Add(p);

                                            find8 = find8 + 1;
                                            if (find8 == 8) break;
                                        }
                                        else if (fnCompareByAngleOK(cellCenter, candidatePos, 0, angleError))
                                        {
                                            //同上
                                            if (grid[cell.X + 1, cell.Y] != null) continue;
                                            removeIndexs.Add(i);

                                            grid[cell.X + 1, cell.Y] = sortValue;
                                            if (maxX < (cell.X + 1)) maxX = cell.X + 1;

                                            Point p = new Point(cell.X + 1, cell.Y);
                                            cellQueue.Add(p);

                                            find8 = find8 + 1;
                                            if (find8 == 8) break;
                                        }
                                        else if (fnCompareByAngleOK(cellCenter, candidatePos, 45, angleError))
                                        {
                                            //同上
                                            if (grid[cell.X + 1, cell.Y - 1] != null) continue;
                                            removeIndexs.Add(i);

                                            grid[cell.X + 1, cell.Y - 1] = sortValue;
                                            if (maxX < (cell.X + 1)) maxX = cell.X + 1;
                                            if (minY > (cell.Y - 1)) minY = cell.Y - 1;

                                            Point p = new Point(cell.X + 1, cell.Y - 1);
                                            cellQueue.Add(p);

                                            find8 = find8 + 1;
                                            if (find8 == 8) break;
                                        }

                                    }
                                    else if (Math.Abs(cellCenter.X - candidatePos.X) < DisTorlerance)
                                    {
                                        if (fnCompareByAngleOK(cellCenter, candidatePos, 90, angleError))
                                        {
                                            //同上
                                            if (grid[cell.X, cell.Y - 1] != null) continue;
                                            removeIndexs.Add(i);

                                            grid[cell.X, cell.Y - 1] = sortValue;
                                            if (minY > (cell.Y - 1)) minY = cell.Y - 1;

                                            Point p = new Point(cell.X, cell.Y - 1);
                                            cellQueue.Add(p);
                                            find8 = find8 + 1;
                                            if (find8 == 8) break;
                                        }
                                        else if (fnCompareByAngleOK(cellCenter, candidatePos, 270, angleError))
                                        {
                                            //同上
                                            if (grid[cell.X, cell.Y + 1] != null) continue;
                                            removeIndexs.Add(i);

                                            grid[cell.X, cell.Y + 1] = sortValue;
                                            if (maxY < (cell.Y + 1)) maxY = cell.Y + 1;

                                            Point p = new Point(cell.X, cell.Y + 1);
                                            cellQueue.Add(p);
                                            find8 = find8 + 1;
                                            if (find8 == 8) break;
                                        }

                                    }

                                }


                            }
                            // Indices are sorted and removed from the highest down, so each
                            // RemoveAt leaves lower indices pointing at the right entries: with
                            // {2, 5}, removing 5 and then 2 works, while removing 2 first would
                            // shift 5 to 4.
                            removeIndexs.Sort();
                            for (int i = removeIndexs.Count - 1; i >= 0; i--)
                            {
                                sortValues.RemoveAt(removeIndexs[i]);
                            }
                            removeIndexs.Clear();
                        }
                        while (!(cellQueue.Count <= 0));


                        //只剪切含有元素的矩阵
                        SortValue[,] rectangleArray = new SortValue[(maxX - minX + 1), (maxY - minY + 1)];

                        // Both bounds are inclusive, so a group spanning x cells 499 to 501 gives
                        // colsLength 2 and three columns.
                        var rowsLength = (maxY - minY);
                        var colsLength = (maxX - minX);

                        for (int i = 0; i <= rowsLength; i++) //行
                        {
                            for (int j = 0; j <= colsLength; j++) //列
                            {
                                // rectangleArray keeps the [column, row] order of grid.
                                rectangleArray[j, i] = grid[minX + j, minY + i];
                            }
                        }

                        sortValueList.Add(rectangleArray);


                        // The grid is cleared only when another group follows; cells of the
                        // finished group would otherwise look occupied to the next one.
                        if ((sortValues.Count) > 0)
                        {
                            Array.Clear(grid, 0, grid.Length);
                        }
                    }
                }
                else
                {
                    // With no matches a single 1×1 empty group is stored, so SmallsByRow ends up
                    // with row 1 holding an empty SmallInfos list.
                    SortValue[,] emptyGrid = new SortValue[1, 1];
                    sortValueList.Add(emptyGrid);
                }

                if (sortValueList.Count > 0)
                {
                    // Rows from earlier calls are dropped; rows are renumbered from 1 across every
                    // group, the first group's rows first.
                    result.SmallsByRow.Clear();
                    int rowNumber = 1;

                    for (int i = 0; i < sortValueList.Count; i++)
                    {
 
                        SortValue[,]  groupGrid  = sortValueList[i];
                        int length0 = groupGrid.GetLength(0);//获取第一维的长度

                        int length1 = groupGrid.GetLength(1);//获取第二维的长度
                        // Each grid row j becomes one SmallInfoMap holding its non-null cells from
                        // the left column to the right, so gaps are skipped rather than kept as
                        // null.
                        for (int j = 0; j < length1; j++) //行
                        {
                            SmallInfoMap smallInfoMap = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, paramFile, result.Pos);
                           
                            smallInfoMap.SmallInfos = new List<SmallInfo>();
                            
                            for (int k = 0; k < length0; k++) //列
                            {
                                if (groupGrid[k, j] != null)
                                {
                                    smallInfoMap.SmallInfos.Add(_smallList[groupGrid[k, j].CSI]);
                                }
                            }

                            // The dictionary was cleared and rowNumber rises after each add, so
                            // this check always passes and every row is added.
                            if (!result.SmallsByRow.ContainsKey(rowNumber))
                            {
                                result.SmallsByRow.Add(rowNumber, smallInfoMap);
                                rowNumber++;
                            }
                        }
                    }

                 
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; result.SmallsByRow may then be cleared or only
                // partly filled.
                AppLog.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Point arguments from SortMatchPlus arrive here through the implicit Point to PointF
        /// conversion.
        /// </summary>
        static bool fnCompareByAngleOK(PointF origin, PointF target, float sBaseAngle, float sAngleTorlerance)
        {
            return fnCompareByAngleOKHMisc(origin, target, sBaseAngle, sAngleTorlerance);
        }


        /// <summary>
        /// 用Hmisc函数来计算两点之间的角度
        /// </summary>
        static bool fnCompareByAngleOKHMisc(PointF origin, PointF target, float sBaseAngle, float sAngleTorlerance)
        {
            bool functionReturnValue = false;
            double DTemp;
            HTuple hDTemp;
            // Angle from a 10 px ray along +X to the line origin→target, in degrees and shifted into
            // 0–360.
            DTemp = HMisc.AngleLl(origin.Y, origin.X, origin.Y, origin.X + 10, origin.Y, origin.X, target.Y, target.X);
            // AngleLl returns radians between -pi and pi; TupleDeg converts them to degrees before
            // negative values are shifted up by 360.
            hDTemp = new HTuple(DTemp);
            DTemp = hDTemp.TupleDeg();
            if (DTemp < 0)
            {
                DTemp = DTemp + 360;
            }
            // The difference wraps at 360: with base 0 and tolerance 30, both 0–30° and 330–360°
            // pass.
            if (Math.Abs(DTemp - sBaseAngle) < sAngleTorlerance || 360 - Math.Abs(DTemp - sBaseAngle) < sAngleTorlerance)
            {
                functionReturnValue = true;
            }
            else
            {
                functionReturnValue = false;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Same kind of test with Math.Atan2 on x/y values. The wrap near 0 is handled only when
        /// the base angle is no larger than the tolerance: with base 0 and tolerance 30, an angle
        /// of 350 gives 350 &gt; 180, becomes 360 - 350 = 10 and passes.
        /// </summary>
        private static bool fnCheckCompareByAngleOK(PointF origin, PointF target, float sBaseAngle, float sAngleTorlerance)
        {
            double dAngle;
            float fCheckAngle;
            //--算出x方向到线的角度(0~360度)
            dAngle = Math.Atan2(target.Y - origin.Y, target.X - origin.X) * 180 / Math.PI;
            if (dAngle < 0)
            {
                dAngle = dAngle + 360;
            }
            //--两线夹角判断(0~180度)
            fCheckAngle = (float)(dAngle - sBaseAngle);
            if (fCheckAngle > 180 && sBaseAngle <= sAngleTorlerance)
            {
                fCheckAngle = (float)(360 - dAngle);
            }   
            return (Math.Abs(fCheckAngle) < sAngleTorlerance);
        }

        #region Hdevelop 转换
        /// <summary>
        /// 做做通道提取
        /// </summary>
        /// <param name="imgOriginal">原始图</param>
        /// <param name="imgR">通道R</param>
        /// <param name="imgG">通道G</param>
        /// <param name="imgB">通道B</param>
        /// <param name="imgH">色度图H</param>
        /// <param name="imgS">饱和度S</param>
        /// <param name="imgV">明度V</param>
        /// <returns></returns>
        public static bool DecImage(HImage imgOriginal, out HImage imgR, out HImage imgG, out HImage imgB, out HImage imgH, out HImage imgS, out HImage imgV)
        {
            // All six outputs start as null, so an image without exactly three channels returns
            // false with all of them null; after an exception the ones already produced stay set.
            bool bResult = false;
            imgR = null;
            imgG = null;
            imgB = null;
            imgH = null;
            imgS = null;
            imgV = null;
            try
            {
                int iChannelCount = (int)imgOriginal.CountChannels();
                if (iChannelCount == 3)//查看多通道的通道数
                {
                    // Decompose3 returns R and gives G and B through out parameters; TransFromRgb
                    // with "hsv" then derives H, S and V from those three. The caller owns all six
                    // images.
                    imgR = imgOriginal.Decompose3(out imgG, out imgB);
                    imgH = imgR.TransFromRgb(imgG, imgB, out imgS, out imgV, "hsv");
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
            }

            return bResult;
        }


        /// <summary>
        /// Returns 0 when either argument is null, which callers cannot tell apart from a true mean
        /// of 0; the standard deviation from Intensity is discarded.
        /// </summary>
        public static double GetMean(HImage image, HRegion region)
        {
            double dMean = 0;
            if (image != null && region != null)
            {
                double dDeviation;
                dMean = image.Intensity(region, out dDeviation);
            }
            return dMean;
        }

        /// <summary>
        /// Builds ho_ROI_0 from the last five objects of hRegRoi2 when it holds at least five;
        /// SelectObj is 1-based, so with count 7 it picks 7, 6, 5, 4 and 3.
        /// </summary>
        private static void TestMethod()
        {
            //扩大区域范围
            HRegion hRegRoi2 = new HRegion();
            var count = hRegRoi2.CountObj();
            if (count >= 5)
            {
                HRegion ho_ROI_0 = new HRegion();
                ho_ROI_0.GenEmptyRegion();

                for (int j = count; j > (count - 5); j--)
                {
                    HRegion hRegionRoi1 = hRegRoi2.SelectObj(j);

                    ho_ROI_0 = ho_ROI_0.ConcatObj(hRegionRoi1);
                }


            }
        }

        /// <summary>
        /// Returns the angle in radians of the smallest enclosing rotated rectangle and its four
        /// corners sorted by row + column ascending. Example: centre (100, 200), angle 0, Row2 10,
        /// Column2 5 gives corners (95,190), (95,210), (105,210), (105,190); their sums 285, 305,
        /// 315, 295 sort them to (95,190), (105,190), (95,210), (105,210).
        /// </summary>
        public static double GetRect2Point(HRegion Region, out HTuple pRows, out HTuple pCols)
        {
            double functionReturnValue = 0;
            double hRow, hCol, Angle, Row2, Column2;
            //正矩形
            Region.SmallestRectangle2(
                out hRow,       //矩形1中心坐标的行坐标
                out hCol,       //矩形1中心坐标的列坐标
                out Angle,      //矩形1的角度
                out Row2,       //矩形1两半边长
                out Column2);   //矩形1两半边长
            functionReturnValue = Angle;

            pRows = new HTuple();
            pCols = new HTuple();

            //绘制矩形的四个点
            double cosA = Math.Cos(Angle);
            double sinA = Math.Sin(Angle);
            double offx = -Row2 * cosA - Column2 * sinA;
            double offy = -Row2 * sinA + Column2 * cosA;
            // The corner labels on these lines describe the order before sorting; afterwards only
            // the row + column sum decides the order.
            pRows[0] = hRow - offy; //左上
            pCols[0] = hCol + offx;

            offx = Row2 * cosA - Column2 * sinA;
            offy = Row2 * sinA + Column2 * cosA;
            pRows[1] = hRow - offy; //右上
            pCols[1] = hCol + offx;

            offx = Row2 * cosA + Column2 * sinA;
            offy = Row2 * sinA - Column2 * cosA;
            pRows[2] = hRow - offy; //右下
            pCols[2] = hCol + offx;

            offx = -Row2 * cosA + Column2 * sinA;
            offy = -Row2 * sinA - Column2 * cosA;
            pRows[3] = hRow - offy; //左下
            pCols[3] = hCol + offx;
            int count = pRows.TupleLength();
            //对四个点进行排序
            for (int i = 0; i < count; i++) //轮循
            {
                for (int j = 0; j < count; j++) //相邻两个数比较，较大的向后移
                {
                    //大者靠右交换顺序
                    if (j < count - 1)
                    {
                        // Bubble sort: count passes of adjacent swaps move the larger row + column
                        // sum to the right; row and column are swapped together so each corner
                        // stays intact, and equal sums keep their order.
                        if ((pRows[j] + pCols[j]) > (pRows[j + 1] + pCols[j + 1]))
                        {
                            double temp1 = pRows[j];
                            double temp2 = pCols[j];

                            pRows[j] = pRows[j + 1];
                            pCols[j] = pCols[j + 1];

                            pRows[j + 1] = temp1;
                            pCols[j + 1] = temp2;

                        }
                    }
                }//j
            } //i

            return functionReturnValue;
        }

        /// <summary>
        /// HObject转换为单通道Image1的HImage
        /// </summary>
        /// <param name="hObj">输入对象</param>
        /// <returns>HImage</returns>
        private static HImage HObjectToHImage1(HObject hObj)
        {
            // Builds a single-channel HImage from the pixel pointer, type and size that
            // GetImagePointer1 reports for hObj.
            HImage hImg = new HImage();
            HTuple type, width, height, pointer;
            HOperatorSet.GetImagePointer1(hObj, out pointer, out type, out width, out height);
            hImg.GenImage1(type, width, height, pointer);
            return hImg;
        }

        /// <summary>
        /// HObject转换为3通道Image3的HImage
        /// </summary>
        /// <param name="hObj">输入对象</param>
        /// <returns>HImage</returns>
        private static HImage HObjectToHImage3(HObject hObj)
        {
            // Same for three-channel images, using the three channel pointers from
            // GetImagePointer3.
            HImage hImg = new HImage();
            HTuple type, width, height, pointerRed, pointerGreen, pointerBlue;
            HOperatorSet.GetImagePointer3(hObj, out pointerRed, out pointerGreen, out pointerBlue, out type, out width, out height);
            hImg.GenImage3(type, width, height, pointerRed, pointerGreen, pointerBlue);
            return hImg;
        }

        #endregion
    }
}

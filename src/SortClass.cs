/*
 * Holds integer position values for one classification result in SortValue. Its constructor fills
 * FRI, FCI, CSI, Row and Column from five arguments, while Repeat can only be set through its
 * property. SortClass has only an empty constructor.
 */
namespace Sense.Algorithm.Silicon
{
    public class SortClass
    {
        public SortClass()
        {
        }
    }
  


    /// <summary>
    /// 分类结果
    /// </summary>
    public class SortValue
    {
        /// <summary>
        /// 像素层数（帧行）
        /// </summary>
        private int _FRI;
        public int FRI
        {
            get { return _FRI; }
            set { _FRI = value; }
        }
        /// <summary>
        /// 列（帧列）
        /// </summary>
        private int _FCI;
        public int FCI
        {
            get { return _FCI; }
            set { _FCI = value; }
        }
        /// <summary>
        /// 层（Repeat行）
        /// </summary>
        private int _CSI;
        public int CSI
        {
            get { return _CSI; }
            set { _CSI = value; }
        }

        /// <summary>
        /// Not set by the constructor, so it stays 0 unless assigned.
        /// </summary>
        private int _Repeat;
        public int Repeat
        {
            get { return _Repeat; }
            set { _Repeat = value; }
        }

        /// <summary>
        /// chip行
        /// </summary>
        private int _Row;
        public int Row
        {
            get { return _Row; }
            set { _Row = value; }
        }
        /// <summary>
        /// chip列
        /// </summary>
        private int _Column;
        public int Column
        {
            get { return _Column; }
            set { _Column = value; }
        }

        /// <summary>
        /// Arguments map in order; example: SortValue(2, 5, 1, 10, 3) gives FRI 2, FCI 5, CSI 1,
        /// Row 10 and Column 3, with Repeat left at 0.
        /// </summary>
        public SortValue(int frameRowIndex, int frameColumnIndex, int chipSetIndex, int row, int column)
        {
            FRI = frameRowIndex;
            FCI = frameColumnIndex;
            CSI = chipSetIndex;
            Row = row;
            Column = column;
        }

    }
}

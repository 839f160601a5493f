/*
 * Three plain data holders group label printing settings: density adjustments, label sizes with
 * multi-up column values, and position offsets. Callers read and write their public fields
 * directly. Each class has a Clear method that resets every field, and both its constructor and
 * its finalizer call it, so a new instance starts with all numbers at zero and the position string
 * at null.
 */
namespace ZALDEFEN.BCP.Windows.Components
{
    /// <summary>
    /// Holds print density adjustment values.
    /// </summary>
    internal class BXDensAdjust
    {
        //Public members
        #region Public Attributes

        public int Direct;
        public int Trans;
        public int mulit;
        public int Head;

        #endregion
        //Constructors and destructors
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public BXDensAdjust()
        {
            Clear();
        }

        ~BXDensAdjust()
        {
            Clear();
        }

        #endregion
        //Public methods
        #region Public Methods

        public void Clear()
        {
            // The chained assignment zeroes all four fields in one statement; a field added to the
            // class but not to this chain would keep its old value after Clear.
            Direct = mulit = Trans = Head = 0;
        }

        #endregion
    }

    /// <summary>
    /// Physical label dimensions sit beside the dot-based form sizes and the multi-up column count
    /// and gap, so one object carries both.
    /// </summary>
    internal class BXLabelSize
    {
        //Public members
        #region Public Attributes

        //Label Physical Size
        public int Pitch;
        public int Width;
        public int Gap;

        //Label Size(Dot) at Form
        public int FormWide;
        public int FormPitch;

        //multi-up Size Parameter
        public int Colums;
        public int ColumnGap;

        #endregion

        //Constructors and destructors
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public BXLabelSize()
        {
            Clear();
        }

        ~BXLabelSize()
        {
            Clear();
        }

        #endregion
        //Public methods
        #region Public Methods

        public void Clear()
        {
            // Every field of the class appears in this chain, so after Clear the object matches a
            // newly constructed one.
            ColumnGap = Colums = FormPitch = FormWide = Gap = Pitch = Width = 0;
        }
        #endregion
    }

    internal class BXPosAdjust
    {
        //Public members
        #region Public Attributes

        public string pos;

        //Offset
        public int xPosOffset;
        public int leftOffset;
        public int topOffset;
        public int CutAdjust;
        public int FeedAdjust;
        public int StopPos;

        #endregion
        //Constructors and destructors
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public BXPosAdjust()
        {
            Clear();
        }

        ~BXPosAdjust()
        {
            Clear();
        }

        #endregion
        //Public methods
        #region Public Methods

        public void Clear()
        {
            // pos is reset to null rather than to an empty string, so code reading it after Clear
            // must handle null.
            pos = null;
            CutAdjust = FeedAdjust = leftOffset = StopPos = topOffset = xPosOffset = 0;
        }
        #endregion
    }
}

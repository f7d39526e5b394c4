/*
 * Weekly schedule editor control: a grid of 24 hour columns by 7 day rows, with day buttons on the
 * left, hour buttons on top, an all button, and a radio button with a colour swatch for each cell
 * type. Pushing buttons sets a selection rectangle on the table. InternalSelectionChanged turns
 * that selection into the description text and raises SelectionChanged. Checking a cell type's
 * radio button writes that type into every selected cell of the ScheduleInfo and repaints the
 * table. Rows become days through GetDayByNumber, columns are hours, and stored ids are resolved
 * back to types through CellTypes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

namespace Cyleno.Common.UI.Controls.Scheduler
{
   public class SchedulerCtrl : System.Windows.Forms.UserControl
   {
      /// <summary>
      /// Pixel size of one grid cell; button positions are divided by these to get column and row
      /// indexes, and type swatches use the same size.
      /// </summary>
      public const int CellWidth = 10;
      public const int CellHeight = 26;
      public const int CellCountByHor = 24;
      public const int CellCountByVert = 7;
      /// <summary>
      /// The long format names the first and last day; the short one is used when both are the same
      /// day.
      /// </summary>
      private const string LabelMask = "{0} through {1} from {2} to {3}";
      private const string LabelShortMask = "{0} from {1} to {2}";

      /// <summary>
      /// Create an instance of SchedulerCtrl.
      /// </summary>
      public SchedulerCtrl()
      {
         // Created before InitializeComponent and Init so CellTypes exists from the start; m_info
         // already exists from its field initializer.
         m_cellTypes = new CellTypeCollection(this);

         InitializeComponent();

         Init();

         // Runs after InitializeComponent, so it captures the label text applied from resources.
         m_labelMask = m_lblDesc.Text;

         CellType permitted = new CellType(0, "Permitted");
         permitted.BackColor = Color.DarkSlateBlue;
         CellTypes.Add(permitted);

         // FillCells gets the permitted type after it is added and before the denied type exists.
         m_info.FillCells(permitted);

         CellType denied = new CellType(1, "Denied");
         denied.BackColor = Color.White;
         CellTypes.Add(denied);
      }

      #region Public events

      public event EventHandler CurrentCellTypeChanged;
      protected void OnCurrentCellTypeChanged()
      { if (this.CurrentCellTypeChanged != null) this.CurrentCellTypeChanged(this, EventArgs.Empty); }

      public event EventHandler SelectionChanged;
      protected void OnSelectionChanged()
      { if (this.SelectionChanged != null) this.SelectionChanged(this, EventArgs.Empty); }

      #endregion

      #region Properties

      [Category("Scheduler")]
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      public CellTypeCollection CellTypes
      { get { return m_cellTypes; } }

      /// <summary>
      /// Gets or sets time schedule data. 
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Localizable(false)]
      public ScheduleInfo ScheduleInfo
      { get { return m_info; } set { m_info = value; m_pnlTable.Invalidate(); } }

      /// <summary>
      /// Gets or sets current cell type.
      /// </summary>
      public CellType CurrentCellType
      {
         // Returns the first type whose radio button is checked, or null when none is.
         get
         {
            foreach (CellType ct in this.CellTypes)
            {
               if (ct.TextControl.Checked == true)
               {
                  return ct;
               }
            }

            return null;
         }
         set
         {
            if (value != null)
            {
               // Checking a radio button fires btn_CheckedChanged, so setting this also applies
               // the type to the current selection.
               value.TextControl.Checked = true;
            }
            else
            {
               foreach (CellType ct in this.CellTypes)
               {
                  ct.TextControl.Checked = false;
               }
            }
         }
      }

      #endregion

      private void Init()
      {
         m_curFirstDayIndex = 0;

         // DayOfWeek names in Sunday-first order, matching GetDayByNumber while the offset is 0.
         m_btnLeft0.Text = DayOfWeek.Sunday.ToString();
         m_btnLeft1.Text = DayOfWeek.Monday.ToString();
         m_btnLeft2.Text = DayOfWeek.Tuesday.ToString();
         m_btnLeft3.Text = DayOfWeek.Wednesday.ToString();
         m_btnLeft4.Text = DayOfWeek.Thursday.ToString();
         m_btnLeft5.Text = DayOfWeek.Friday.ToString();
         m_btnLeft6.Text = DayOfWeek.Saturday.ToString();
      }

      /// <summary>
      /// Orders buttons by X, or by Y when their parent panel is vertical, so the first sorted
      /// button is the leftmost or topmost.
      /// </summary>
      private int PushButtonComparison(PushButton b1, PushButton b2)
      {
         int x1 = b1.Location.X, x2 = b2.Location.X;
         if (((PushButtonsPanel)b1.Parent).IsVertical == true)
         {
            x1 = b1.Location.Y;
            x2 = b2.Location.Y;
         }

         if (x1 < x2)
         {
            return -1;
         }

         if (x1 > x2)
         {
            return 1;
         }

         return 0;
      }

      /// <summary>
      /// Builds a swatch in the type's colour and a radio button with its display name, adds both
      /// to the cell type panel and stores them on the type.
      /// </summary>
      private void CreateCellTypeControl(CellType cellType)
      {
         Panel p = new Panel();
         p.BorderStyle = BorderStyle.FixedSingle;
         p.Size = new Size(CellWidth, CellHeight);
         p.BackColor = cellType.BackColor;
         m_pnlCellTypes.Controls.Add(p);
         cellType.ImageControl = p;

         RadioButton rb = new RadioButton();
         rb.Text = cellType.DisplayName;
         rb.CheckedChanged += new EventHandler(btn_CheckedChanged);
         m_pnlCellTypes.Controls.Add(rb);
         cellType.TextControl = rb;
      }

      #region Internal Methods

      /// <summary>
      /// Translates the row into a day, asks m_info for the id at that hour column, and resolves
      /// the id through the collection.
      /// </summary>
      internal CellType InternalGetTypeOfCell(int x, int y)
      {
         int id = m_info.GetIdOfCell(x, this.GetDayByNumber(y));
         return m_cellTypes.FindByID(id);
      }

      internal CellType InternalGetTypeOfCells(Rectangle rect)
      {
         int id = m_info.GetIdOfCells(rect.Left, this.GetDaysByNumber(rect.Top, rect.Height), rect.Width);
         return m_cellTypes.FindByID(id);
      }

      /// <summary>
      /// Creates missing controls and stacks all types vertically, centered in the cell type panel
      /// with 3 pixels between rows.
      /// </summary>
      internal void InternalUpdateCellTypes()
      {
         int count = this.CellTypes.Count;
         for (int i = 0; i < count; i++)
         {
            CellType ct = this.CellTypes[i];
            if (!ct.ControlCreated)
            {
               this.CreateCellTypeControl(ct);
            }

            // Example: 2 types give (26+3)*2-3 = 55; in a 100-pixel panel yOffset is 22, so rows
            // sit at 22 and 51, each text 15 pixels right of its swatch.
            int fullHeight = (CellHeight + 3) * count - 3;
            int yOffset = (m_pnlCellTypes.Height - fullHeight) / 2;
            ct.ImageControl.Location = new Point(0, yOffset + (CellHeight + 3) * i);
            ct.TextControl.Location = new Point(ct.ImageControl.Size.Width + 5, ct.ImageControl.Location.Y + 1);
         }
      }

      internal void InternalSelectionChanged()
      {
         Rectangle rc = m_pnlTable.Selection;
         if (rc == Rectangle.Empty)
         {
            m_lblDesc.Text = String.Empty;
         }
         else
         {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.DateTimeFormatInfo datetime = culture.DateTimeFormat;

            // Bottom and Right are exclusive, hence the -1: Top=1, Height=5 gives rows 1 and 5,
            // Monday through Friday with a zero offset.
            string day1 = Enum.GetName(typeof(DayOfWeek), GetDayByNumber(rc.Top));
            string day2 = Enum.GetName(typeof(DayOfWeek), GetDayByNumber(rc.Bottom - 1));
            // The end is the last minute of the last hour: Left=9, Width=8 gives 9:00 to 16:59 in
            // a 24-hour culture.
            string time1 = new DateTime(1, 1, 1, rc.Left, 0, 0).ToString(datetime.ShortTimePattern);
            string time2 = new DateTime(1, 1, 1, rc.Right - 1, 59, 0).ToString(datetime.ShortTimePattern);

            if (day1 == day2)
            {
               m_lblDesc.Text = String.Format(LabelShortMask, day1, time1, time2);
            }
            else
            {
               m_lblDesc.Text = String.Format(LabelMask, day1, day2, time1, time2);
            }
         }

         OnSelectionChanged();
      }

      internal DayOfWeek GetDayByNumber(int num)
      {
         // Adds the offset and wraps with modulo 7; with offset 1, row 6 gives 7 % 7 = 0, Sunday.
         return (DayOfWeek)((m_curFirstDayIndex + num) % CellCountByVert);
      }

      internal DayOfWeek[] GetDaysByNumber(int numFirst, int length)
      {
         DayOfWeek[] days = new DayOfWeek[length];

         for (int i = 0; i < length; i++)
         {
            days[i] = GetDayByNumber(i + numFirst);
         }

         return days;
      }
      #endregion

      #region Cell types buttons

      private void btn_CheckedChanged(object sender, EventArgs e)
      {
         RadioButton rb = (RadioButton)sender;
         // Switching radio buttons raises this for the unchecked one too; only the newly checked
         // one should act.
         if (rb.Checked == false)
         {
            return;
         }

         CellType ct = this.CurrentCellType;
         Rectangle rect = m_pnlTable.Selection;
         if (ct != null && rect != Rectangle.Empty)
         {
            // Writes the current type into every selected cell row by row, then repaints; nothing
            // happens without a type or a selection.
            for (int i = rect.Top; i < rect.Top + rect.Height; i++)
            {
               for (int j = rect.Left; j < rect.Left + rect.Width; j++)
               {
                  m_info.SetIdOfCell(j, GetDayByNumber(i), ct);
               }
            }

            m_pnlTable.Invalidate();
         }
      }

      #endregion

      #region Push buttons group: Day of Week

      private void m_pnlLeft_PushStateChanged(object sender, EventArgs e)
      {
         if (m_pnlLeft.SelectedButtons.Count == 0)
         {
            m_pnlTable.SelectRectangle(Rectangle.Empty);
            return;
         }
         else
         {
            // Sorting puts the topmost pushed button first; Y=26 gives row 1, and the rectangle
            // covers all 24 hours over as many rows as buttons are pushed.
            m_pnlLeft.SelectedButtons.Sort(new Comparison<PushButton>(this.PushButtonComparison));

            m_pnlTable.SelectRectangle(new Rectangle(0,
                                                     m_pnlLeft.SelectedButtons[0].Location.Y / CellHeight,
                                                     CellCountByHor,
                                                     m_pnlLeft.SelectedButtons.Count));
         }
      }

      #endregion

      #region Push buttons group: Time

      private void m_pnlTop_PushStateChanged(object sender, EventArgs e)
      {
         if (m_pnlTop.SelectedButtons.Count == 0)
         {
            m_pnlTable.SelectRectangle(Rectangle.Empty);
            return;
         }
         else
         {
            // The leftmost pushed button's X gives the first column, e.g. X=90 gives column 9,
            // spanning all 7 rows.
            m_pnlTop.SelectedButtons.Sort(new Comparison<PushButton>(PushButtonComparison));
            m_pnlTable.SelectRectangle(new Rectangle(m_pnlTop.SelectedButtons[0].Location.X / CellWidth,
                                                     0,
                                                     m_pnlTop.SelectedButtons.Count,
                                                     CellCountByVert));
         }
      }

      #endregion

      private void m_btnAll_PushStateChanged(object sender, EventArgs e)
      {
         // Only the change to pushed selects the whole grid.
         if (m_btnAll.Pushed == false)
         {
            return;
         }
         else
         {
            m_pnlTable.SelectRectangle(new Rectangle(0, 0, CellCountByHor, CellCountByVert));
         }
      }

      private void m_btnAll_MouseCaptureChanged(object sender, EventArgs e)
      {
         // When mouse capture ends, the selection stays only if the cursor is still over the all
         // button.
         PushButton btn = this.GetChildAtPoint(this.PointToClient(Control.MousePosition)) as PushButton;
         if (btn == m_btnAll)
         {
            return;
         }
         else
         {
            m_pnlTable.SelectRectangle(Rectangle.Empty);
         }
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }

         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// This method is required for Windows forms designer support.
      /// Do not change the method contents inside the source code editor. The Forms designer might
      /// not be able to load this method if it was changed manually.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedulerCtrl));
         this.m_pnlCellTypes = new System.Windows.Forms.Panel();
         this.m_picTime = new System.Windows.Forms.PictureBox();
         this.m_lblDesc = new System.Windows.Forms.Label();
         this.m_pnlTable = new Cyleno.Common.UI.Controls.Scheduler.SchedulerTable();
         this.m_pnlTop = new Cyleno.Common.UI.Controls.Scheduler.PushButtonsPanel();
         this.m_btnTop23 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop21 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop22 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop19 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop20 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop16 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop15 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop17 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop18 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop14 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop13 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop12 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop11 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop10 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop8 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop9 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop6 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop7 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop3 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop2 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop4 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop5 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop1 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnTop0 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnAll = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_pnlLeft = new Cyleno.Common.UI.Controls.Scheduler.PushButtonsPanel();
         this.m_btnLeft6 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnLeft5 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnLeft4 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnLeft3 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnLeft2 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnLeft1 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         this.m_btnLeft0 = new Cyleno.Common.UI.Controls.Scheduler.PushButton();
         ((System.ComponentModel.ISupportInitialize)(this.m_picTime)).BeginInit();
         this.m_pnlTop.SuspendLayout();
         this.m_pnlLeft.SuspendLayout();
         this.SuspendLayout();
         // 
         // m_pnlCellTypes
         // 
         resources.ApplyResources(this.m_pnlCellTypes, "m_pnlCellTypes");
         this.m_pnlCellTypes.Name = "m_pnlCellTypes";
         // 
         // m_picTime
         // 
         resources.ApplyResources(this.m_picTime, "m_picTime");
         this.m_picTime.InitialImage = null;
         this.m_picTime.Name = "m_picTime";
         this.m_picTime.TabStop = false;
         // 
         // m_lblDesc
         // 
         resources.ApplyResources(this.m_lblDesc, "m_lblDesc");
         this.m_lblDesc.Name = "m_lblDesc";
         // 
         // m_pnlTable
         // 
         resources.ApplyResources(this.m_pnlTable, "m_pnlTable");
         this.m_pnlTable.Name = "m_pnlTable";
         // 
         // m_pnlTop
         // 
         this.m_pnlTop.Controls.Add(this.m_btnTop23);
         this.m_pnlTop.Controls.Add(this.m_btnTop21);
         this.m_pnlTop.Controls.Add(this.m_btnTop22);
         this.m_pnlTop.Controls.Add(this.m_btnTop19);
         this.m_pnlTop.Controls.Add(this.m_btnTop20);
         this.m_pnlTop.Controls.Add(this.m_btnTop16);
         this.m_pnlTop.Controls.Add(this.m_btnTop15);
         this.m_pnlTop.Controls.Add(this.m_btnTop17);
         this.m_pnlTop.Controls.Add(this.m_btnTop18);
         this.m_pnlTop.Controls.Add(this.m_btnTop14);
         this.m_pnlTop.Controls.Add(this.m_btnTop13);
         this.m_pnlTop.Controls.Add(this.m_btnTop12);
         this.m_pnlTop.Controls.Add(this.m_btnTop11);
         this.m_pnlTop.Controls.Add(this.m_btnTop10);
         this.m_pnlTop.Controls.Add(this.m_btnTop8);
         this.m_pnlTop.Controls.Add(this.m_btnTop9);
         this.m_pnlTop.Controls.Add(this.m_btnTop6);
         this.m_pnlTop.Controls.Add(this.m_btnTop7);
         this.m_pnlTop.Controls.Add(this.m_btnTop3);
         this.m_pnlTop.Controls.Add(this.m_btnTop2);
         this.m_pnlTop.Controls.Add(this.m_btnTop4);
         this.m_pnlTop.Controls.Add(this.m_btnTop5);
         this.m_pnlTop.Controls.Add(this.m_btnTop1);
         this.m_pnlTop.Controls.Add(this.m_btnTop0);
         resources.ApplyResources(this.m_pnlTop, "m_pnlTop");
         this.m_pnlTop.Name = "m_pnlTop";
         this.m_pnlTop.PushStateChanged += new System.EventHandler(this.m_pnlTop_PushStateChanged);
         // 
         // m_btnTop23
         // 
         resources.ApplyResources(this.m_btnTop23, "m_btnTop23");
         this.m_btnTop23.AutoPop = false;
         this.m_btnTop23.Name = "m_btnTop23";
         this.m_btnTop23.Pushed = false;
         this.m_btnTop23.UseVisualStyleBackColor = true;
         // 
         // m_btnTop21
         // 
         resources.ApplyResources(this.m_btnTop21, "m_btnTop21");
         this.m_btnTop21.AutoPop = false;
         this.m_btnTop21.Name = "m_btnTop21";
         this.m_btnTop21.Pushed = false;
         this.m_btnTop21.UseVisualStyleBackColor = true;
         // 
         // m_btnTop22
         // 
         resources.ApplyResources(this.m_btnTop22, "m_btnTop22");
         this.m_btnTop22.AutoPop = false;
         this.m_btnTop22.Name = "m_btnTop22";
         this.m_btnTop22.Pushed = false;
         this.m_btnTop22.UseVisualStyleBackColor = true;
         // 
         // m_btnTop19
         // 
         resources.ApplyResources(this.m_btnTop19, "m_btnTop19");
         this.m_btnTop19.AutoPop = false;
         this.m_btnTop19.Name = "m_btnTop19";
         this.m_btnTop19.Pushed = false;
         this.m_btnTop19.UseVisualStyleBackColor = true;
         // 
         // m_btnTop20
         // 
         resources.ApplyResources(this.m_btnTop20, "m_btnTop20");
         this.m_btnTop20.AutoPop = false;
         this.m_btnTop20.Name = "m_btnTop20";
         this.m_btnTop20.Pushed = false;
         this.m_btnTop20.UseVisualStyleBackColor = true;
         // 
         // m_btnTop16
         // 
         resources.ApplyResources(this.m_btnTop16, "m_btnTop16");
         this.m_btnTop16.AutoPop = false;
         this.m_btnTop16.Name = "m_btnTop16";
         this.m_btnTop16.Pushed = false;
         this.m_btnTop16.UseVisualStyleBackColor = true;
         // 
         // m_btnTop15
         // 
         resources.ApplyResources(this.m_btnTop15, "m_btnTop15");
         this.m_btnTop15.AutoPop = false;
         this.m_btnTop15.Name = "m_btnTop15";
         this.m_btnTop15.Pushed = false;
         this.m_btnTop15.UseVisualStyleBackColor = true;
         // 
         // m_btnTop17
         // 
         resources.ApplyResources(this.m_btnTop17, "m_btnTop17");
         this.m_btnTop17.AutoPop = false;
         this.m_btnTop17.Name = "m_btnTop17";
         this.m_btnTop17.Pushed = false;
         this.m_btnTop17.UseVisualStyleBackColor = true;
         // 
         // m_btnTop18
         // 
         resources.ApplyResources(this.m_btnTop18, "m_btnTop18");
         this.m_btnTop18.AutoPop = false;
         this.m_btnTop18.Name = "m_btnTop18";
         this.m_btnTop18.Pushed = false;
         this.m_btnTop18.UseVisualStyleBackColor = true;
         // 
         // m_btnTop14
         // 
         resources.ApplyResources(this.m_btnTop14, "m_btnTop14");
         this.m_btnTop14.AutoPop = false;
         this.m_btnTop14.Name = "m_btnTop14";
         this.m_btnTop14.Pushed = false;
         this.m_btnTop14.UseVisualStyleBackColor = true;
         // 
         // m_btnTop13
         // 
         resources.ApplyResources(this.m_btnTop13, "m_btnTop13");
         this.m_btnTop13.AutoPop = false;
         this.m_btnTop13.Name = "m_btnTop13";
         this.m_btnTop13.Pushed = false;
         this.m_btnTop13.UseVisualStyleBackColor = true;
         // 
         // m_btnTop12
         // 
         resources.ApplyResources(this.m_btnTop12, "m_btnTop12");
         this.m_btnTop12.AutoPop = false;
         this.m_btnTop12.Name = "m_btnTop12";
         this.m_btnTop12.Pushed = false;
         this.m_btnTop12.UseVisualStyleBackColor = true;
         // 
         // m_btnTop11
         // 
         resources.ApplyResources(this.m_btnTop11, "m_btnTop11");
         this.m_btnTop11.AutoPop = false;
         this.m_btnTop11.Name = "m_btnTop11";
         this.m_btnTop11.Pushed = false;
         this.m_btnTop11.UseVisualStyleBackColor = true;
         // 
         // m_btnTop10
         // 
         resources.ApplyResources(this.m_btnTop10, "m_btnTop10");
         this.m_btnTop10.AutoPop = false;
         this.m_btnTop10.Name = "m_btnTop10";
         this.m_btnTop10.Pushed = false;
         this.m_btnTop10.UseVisualStyleBackColor = true;
         // 
         // m_btnTop8
         // 
         resources.ApplyResources(this.m_btnTop8, "m_btnTop8");
         this.m_btnTop8.AutoPop = false;
         this.m_btnTop8.Name = "m_btnTop8";
         this.m_btnTop8.Pushed = false;
         this.m_btnTop8.UseVisualStyleBackColor = true;
         // 
         // m_btnTop9
         // 
         resources.ApplyResources(this.m_btnTop9, "m_btnTop9");
         this.m_btnTop9.AutoPop = false;
         this.m_btnTop9.Name = "m_btnTop9";
         this.m_btnTop9.Pushed = false;
         this.m_btnTop9.UseVisualStyleBackColor = true;
         // 
         // m_btnTop6
         // 
         resources.ApplyResources(this.m_btnTop6, "m_btnTop6");
         this.m_btnTop6.AutoPop = false;
         this.m_btnTop6.Name = "m_btnTop6";
         this.m_btnTop6.Pushed = false;
         this.m_btnTop6.UseVisualStyleBackColor = true;
         // 
         // m_btnTop7
         // 
         resources.ApplyResources(this.m_btnTop7, "m_btnTop7");
         this.m_btnTop7.AutoPop = false;
         this.m_btnTop7.Name = "m_btnTop7";
         this.m_btnTop7.Pushed = false;
         this.m_btnTop7.UseVisualStyleBackColor = true;
         // 
         // m_btnTop3
         // 
         resources.ApplyResources(this.m_btnTop3, "m_btnTop3");
         this.m_btnTop3.AutoPop = false;
         this.m_btnTop3.Name = "m_btnTop3";
         this.m_btnTop3.Pushed = false;
         this.m_btnTop3.UseVisualStyleBackColor = true;
         // 
         // m_btnTop2
         // 
         resources.ApplyResources(this.m_btnTop2, "m_btnTop2");
         this.m_btnTop2.AutoPop = false;
         this.m_btnTop2.Name = "m_btnTop2";
         this.m_btnTop2.Pushed = false;
         this.m_btnTop2.UseVisualStyleBackColor = true;
         // 
         // m_btnTop4
         // 
         resources.ApplyResources(this.m_btnTop4, "m_btnTop4");
         this.m_btnTop4.AutoPop = false;
         this.m_btnTop4.Name = "m_btnTop4";
         this.m_btnTop4.Pushed = false;
         this.m_btnTop4.UseVisualStyleBackColor = true;
         // 
         // m_btnTop5
         // 
         resources.ApplyResources(this.m_btnTop5, "m_btnTop5");
         this.m_btnTop5.AutoPop = false;
         this.m_btnTop5.Name = "m_btnTop5";
         this.m_btnTop5.Pushed = false;
         this.m_btnTop5.UseVisualStyleBackColor = true;
         // 
         // m_btnTop1
         // 
         resources.ApplyResources(this.m_btnTop1, "m_btnTop1");
         this.m_btnTop1.AutoPop = false;
         this.m_btnTop1.Name = "m_btnTop1";
         this.m_btnTop1.Pushed = false;
         this.m_btnTop1.UseVisualStyleBackColor = true;
         // 
         // m_btnTop0
         // 
         resources.ApplyResources(this.m_btnTop0, "m_btnTop0");
         this.m_btnTop0.AutoPop = false;
         this.m_btnTop0.Name = "m_btnTop0";
         this.m_btnTop0.Pushed = false;
         this.m_btnTop0.UseVisualStyleBackColor = true;
         // 
         // m_btnAll
         // 
         resources.ApplyResources(this.m_btnAll, "m_btnAll");
         this.m_btnAll.Name = "m_btnAll";
         this.m_btnAll.Pushed = false;
         this.m_btnAll.UseVisualStyleBackColor = true;
         this.m_btnAll.PushStateChanged += new System.EventHandler(this.m_btnAll_PushStateChanged);
         this.m_btnAll.MouseCaptureChanged += new System.EventHandler(this.m_btnAll_MouseCaptureChanged);
         // 
         // m_pnlLeft
         // 
         this.m_pnlLeft.Controls.Add(this.m_btnLeft6);
         this.m_pnlLeft.Controls.Add(this.m_btnLeft5);
         this.m_pnlLeft.Controls.Add(this.m_btnLeft4);
         this.m_pnlLeft.Controls.Add(this.m_btnLeft3);
         this.m_pnlLeft.Controls.Add(this.m_btnLeft2);
         this.m_pnlLeft.Controls.Add(this.m_btnLeft1);
         this.m_pnlLeft.Controls.Add(this.m_btnLeft0);
         resources.ApplyResources(this.m_pnlLeft, "m_pnlLeft");
         this.m_pnlLeft.Name = "m_pnlLeft";
         this.m_pnlLeft.PushStateChanged += new System.EventHandler(this.m_pnlLeft_PushStateChanged);
         // 
         // m_btnLeft6
         // 
         resources.ApplyResources(this.m_btnLeft6, "m_btnLeft6");
         this.m_btnLeft6.AutoPop = false;
         this.m_btnLeft6.Name = "m_btnLeft6";
         this.m_btnLeft6.Pushed = false;
         this.m_btnLeft6.UseVisualStyleBackColor = true;
         // 
         // m_btnLeft5
         // 
         resources.ApplyResources(this.m_btnLeft5, "m_btnLeft5");
         this.m_btnLeft5.AutoPop = false;
         this.m_btnLeft5.Name = "m_btnLeft5";
         this.m_btnLeft5.Pushed = false;
         this.m_btnLeft5.UseVisualStyleBackColor = true;
         // 
         // m_btnLeft4
         // 
         resources.ApplyResources(this.m_btnLeft4, "m_btnLeft4");
         this.m_btnLeft4.AutoPop = false;
         this.m_btnLeft4.Name = "m_btnLeft4";
         this.m_btnLeft4.Pushed = false;
         this.m_btnLeft4.UseVisualStyleBackColor = true;
         // 
         // m_btnLeft3
         // 
         resources.ApplyResources(this.m_btnLeft3, "m_btnLeft3");
         this.m_btnLeft3.AutoPop = false;
         this.m_btnLeft3.Name = "m_btnLeft3";
         this.m_btnLeft3.Pushed = false;
         this.m_btnLeft3.UseVisualStyleBackColor = true;
         // 
         // m_btnLeft2
         // 
         resources.ApplyResources(this.m_btnLeft2, "m_btnLeft2");
         this.m_btnLeft2.AutoPop = false;
         this.m_btnLeft2.Name = "m_btnLeft2";
         this.m_btnLeft2.Pushed = false;
         this.m_btnLeft2.UseVisualStyleBackColor = true;
         // 
         // m_btnLeft1
         // 
         resources.ApplyResources(this.m_btnLeft1, "m_btnLeft1");
         this.m_btnLeft1.AutoPop = false;
         this.m_btnLeft1.Name = "m_btnLeft1";
         this.m_btnLeft1.Pushed = false;
         this.m_btnLeft1.UseVisualStyleBackColor = true;
         // 
         // m_btnLeft0
         // 
         resources.ApplyResources(this.m_btnLeft0, "m_btnLeft0");
         this.m_btnLeft0.AutoPop = false;
         this.m_btnLeft0.Name = "m_btnLeft0";
         this.m_btnLeft0.Pushed = false;
         this.m_btnLeft0.UseVisualStyleBackColor = true;
         // 
         // SchedulerCtrl
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.m_lblDesc);
         this.Controls.Add(this.m_picTime);
         this.Controls.Add(this.m_pnlCellTypes);
         this.Controls.Add(this.m_pnlTable);
         this.Controls.Add(this.m_pnlTop);
         this.Controls.Add(this.m_btnAll);
         this.Controls.Add(this.m_pnlLeft);
         this.MinimumSize = new System.Drawing.Size(438, 277);
         this.Name = "SchedulerCtrl";
         ((System.ComponentModel.ISupportInitialize)(this.m_picTime)).EndInit();
         this.m_pnlTop.ResumeLayout(false);
         this.m_pnlLeft.ResumeLayout(false);
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion

      #region Private Members

      private string m_labelMask;

      private CellTypeCollection m_cellTypes;

      /// <summary>
      /// Cell type ids per day and hour; replacing it through ScheduleInfo repaints the table.
      /// </summary>
      private ScheduleInfo m_info = new ScheduleInfo();

      /// <summary>
      /// Offset added to each row index before mapping to a DayOfWeek.
      /// </summary>
      private int m_curFirstDayIndex;

      private System.ComponentModel.IContainer components;
      private PushButton m_btnLeft0;
      private PushButtonsPanel m_pnlLeft;
      private PushButton m_btnLeft6;
      private PushButton m_btnLeft5;
      private PushButton m_btnLeft4;
      private PushButton m_btnLeft3;
      private PushButton m_btnLeft2;
      private PushButton m_btnLeft1;
      private PushButton m_btnAll;
      private PushButtonsPanel m_pnlTop;
      private PushButton m_btnTop10;
      private PushButton m_btnTop8;
      private PushButton m_btnTop9;
      private PushButton m_btnTop6;
      private PushButton m_btnTop7;
      private PushButton m_btnTop3;
      private PushButton m_btnTop2;
      private PushButton m_btnTop4;
      private PushButton m_btnTop5;
      private PushButton m_btnTop1;
      private PushButton m_btnTop0;
      private PushButton m_btnTop12;
      private PushButton m_btnTop11;
      private PushButton m_btnTop23;
      private PushButton m_btnTop21;
      private PushButton m_btnTop22;
      private PushButton m_btnTop19;
      private PushButton m_btnTop20;
      private PushButton m_btnTop16;
      private PushButton m_btnTop15;
      private PushButton m_btnTop17;
      private PushButton m_btnTop18;
      private PushButton m_btnTop14;
      private PushButton m_btnTop13;
      private SchedulerTable m_pnlTable;
      private System.Windows.Forms.Panel m_pnlCellTypes;
      private System.Windows.Forms.PictureBox m_picTime;
      private System.Windows.Forms.Label m_lblDesc;

      #endregion
   }
}

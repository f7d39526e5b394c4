/*
 * Drives the Windows Forms dialogs and controls of Cyleno.Common.UI by showing them and acting on
 * their child controls, which are found by name. The schedule tests go from a SchedulerForm's week
 * grid to the ScheduleInfo it fills; that object holds a cell type id per hour and weekday and
 * serializes to a string. Other tests answer a QuestionForm and place PleaseWait over a parent.
 * They also split a principal name with ADPicker and run the flags editor of its filter through an
 * editor service written in the test. The last test calls a StringBuilder late-bound through
 * WrappedComObject.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using CommonTools;
using Cyleno.Common.Interop;
using Cyleno.Common.UI;
using Cyleno.Common.UI.Controls.Scheduler;
using Xunit;

namespace Tests.Cyleno
{
    public class UITests
    {
        [Fact]
        public void ScheduleDialogShowsWeekGridAndDeniesSelectedCells()
        {
            // The invariant culture keeps the formatted description texts below the same on any
            // machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (SchedulerForm form = new SchedulerForm(new ScheduleInfo()))
            {
                form.Show();
                // Child controls are found by name: the scheduler, its weekday buttons on the
                // left, its hour buttons on top, and its table.
                Control ctrl = form.Controls["m_ctrlScheduler"];
                SchedulerCtrl scheduler = (SchedulerCtrl)ctrl;
                Control days = ctrl.Controls["m_pnlLeft"], hours = ctrl.Controls["m_pnlTop"];
                SchedulerTable table = (SchedulerTable)ctrl.Controls["m_pnlTable"];
                // Row n is the day (DayOfWeek)n, so row 0 is Sunday and row 1 is Monday, each
                // placed one CellHeight below the last.
                for (int n = 0; n < SchedulerCtrl.CellCountByVert; n++)
                {
                    Assert.Equal(n * SchedulerCtrl.CellHeight, days.Controls["m_btnLeft" + n].Top);
                    Assert.Equal(((DayOfWeek)n).ToString(), days.Controls["m_btnLeft" + n].Text);
                }
                // Each hour button sits one CellWidth to the right of the previous one.
                for (int n = 0; n < SchedulerCtrl.CellCountByHor; n++)
                {
                    Assert.Equal(n * SchedulerCtrl.CellWidth, hours.Controls["m_btnTop" + n].Left);
                }
                Assert.True(table.Width >= 240 && table.Height >= 182);
                using (Bitmap bmp = new Bitmap(table.Width, table.Height))
                {
                    // Painting the whole table into a bitmap runs its drawing code. Only the
                    // absence of an exception is checked.
                    table.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                }

                // Monday by its day button, then Denied.
                ((PushButton)days.Controls["m_btnLeft1"]).Pushed = true;
                // A selection rectangle is hours by days: x 0 with width 24 covers every hour, and
                // y 1 with height 1 is Monday alone.
                Assert.Equal(new Rectangle(0, 1, 24, 1), table.Selection);
                // A new ScheduleInfo has every cell Permitted, so that is the selection's current
                // type.
                Assert.Equal("Permitted", scheduler.CurrentCellType.DisplayName);
                Assert.Equal("Monday from 00:00 to 23:59", ctrl.Controls["m_lblDesc"].Text);
                // Setting the current type applies it to every selected cell; id 1 is the Denied
                // type.
                scheduler.CurrentCellType = scheduler.CellTypes.FindByID(1);

                // Wednesday 9:00-16:59 dragged out on the table.
                table.SelectRectangle(new Rectangle(9, 3, 8, 1));
                // Setting the type on columns 9 to 16 of row 3, which is Wednesday, marks eight
                // hours. The description reads them as 09:00 to 16:59.
                scheduler.CurrentCellType = scheduler.CellTypes.FindByID(1);
                Assert.Equal("Wednesday from 09:00 to 16:59", ctrl.Controls["m_lblDesc"].Text);

                // A selection over both types has no current type.
                table.SelectRectangle(new Rectangle(0, 0, 24, 2));
                // Rows 0 and 1 mix Sunday's Permitted cells with Monday's Denied cells, so no
                // single type applies.
                Assert.Null(scheduler.CurrentCellType);

                // The form's ScheduleInfo holds what was set in the grid: Monday Denied all day,
                // Wednesday Denied from 9 to 16, and Sunday still Permitted.
                ScheduleInfo info = form.ScheduleInfo;
                for (int h = 0; h < 24; h++)
                {
                    Assert.Equal(1, info.GetIdOfCell(h, DayOfWeek.Monday));
                    Assert.Equal(h >= 9 && h <= 16 ? 1 : 0, info.GetIdOfCell(h, DayOfWeek.Wednesday));
                    Assert.Equal(0, info.GetIdOfCell(h, DayOfWeek.Sunday));
                }
                // CheckOccurrence tells whether the cell for a time has the given id. A Wednesday
                // at 8:30 falls in a Permitted hour, and 9:00 falls in a Denied one.
                Assert.True(info.CheckOccurrence(new DateTime(2024, 1, 3, 8, 30, 0), 0));
                Assert.False(info.CheckOccurrence(new DateTime(2024, 1, 3, 9, 0, 0), 0));
            }
        }

        [Fact]
        public void ScheduleSerializeRoundTrips()
        {
            ScheduleInfo info = new ScheduleInfo();
            info.SetIdOfCell(23, DayOfWeek.Saturday, new CellType(1, "Denied"));
            info.SetIdOfCell(0, DayOfWeek.Sunday, new CellType(2, "Other"));

            // Serialize then Deserialize keeps both set cells, id 2 included, and leaves the rest
            // at 0. Serializing the copy gives the same text again.
            ScheduleInfo back = ScheduleInfo.Deserialize(info.Serialize());

            Assert.Equal(info.Serialize(), back.Serialize());
            Assert.Equal(1, back.GetIdOfCell(23, DayOfWeek.Saturday));
            Assert.Equal(2, back.GetIdOfCell(0, DayOfWeek.Sunday));
            Assert.Equal(0, back.GetIdOfCell(22, DayOfWeek.Saturday));
        }

        /// <summary>
        /// Shows a three-button question with a do-not-ask option as a modal dialog and returns its
        /// answer. act runs from Shown, once the dialog is on screen, because ShowDialog blocks
        /// until the dialog closes.
        /// </summary>
        private static Answer Ask(Answer cancel, Action<QuestionForm> act)
        {
            QuestionFormSettings settings = new QuestionFormSettings();
            settings.Caption = "Replace";
            settings.Text = "The file exists.\r\nReplace it?";
            settings.IconType = MessageBoxIcon.Question;
            settings.DoNotAskOption.Visible = true;
            settings.AnswerButtons.Add(new AnswerButton("Yes", Answer.Yes));
            settings.AnswerButtons.Add(new AnswerButton("No", Answer.No));
            settings.AnswerButtons.Add(new AnswerButton("Cancel", Answer.Cancel));
            using (QuestionForm form = new QuestionForm(settings, cancel))
            {
                form.Shown += delegate { act(form); };
                return form.ShowDialog();
            }
        }

        [Fact]
        public void QuestionDialogReturnsPressedOrCancelAnswer()
        {
            // The button named m_btn2 answers No, even though the cancel answer passed is Cancel.
            Assert.Equal(Answer.No, Ask(Answer.Cancel, f => ((Button)f.Controls["m_pnlMain"].Controls["m_btn2"]).PerformClick()));
            // The form's CancelButton gives Cancel even when the cancel answer passed is None.
            Assert.Equal(Answer.Cancel, Ask(Answer.None, f => ((Button)f.CancelButton).PerformClick()));
            // Closing without pressing a button returns the cancel answer passed to the form.
            Assert.Equal(Answer.None, Ask(Answer.None, f => f.Close()));
        }

        [Fact]
        public void PleaseWaitOpensOverParent()
        {
            using (Form parent = new Form())
            {
                parent.Bounds = new Rectangle(100, 100, 600, 400);
                using (PleaseWait wait = new PleaseWait("Copying", parent))
                {
                    wait.Show();
                    // The label puts "Please wait..." on its own line above the text passed in.
                    Assert.Equal("Please wait...\nCopying", wait.Controls["label1"].Text);
                    // The dialog is centred across the parent: 100 + 600 / 2 = 400 is the parent's
                    // middle, less half the dialog's width.
                    Assert.Equal(400 - wait.Width / 2, wait.Left);
                    wait.Close();
                }
            }
        }

        [Fact]
        public void ADPickerConstructsAndSplitsUPN()
        {
            using (ADPicker picker = new ADPicker())
            {
                // A new picker filters on users in both its uplevel and downlevel filters, and
                // Reset keeps the downlevel one.
                Assert.Equal(adPickerUplevelFilter.DSOP_FILTER_USERS, picker.UplevelFilter);
                Assert.Equal(adPickerDownlevelFilter.DSOP_DOWNLEVEL_FILTER_USERS, picker.DownlevelFilter);
                picker.Reset();
                Assert.Equal(adPickerDownlevelFilter.DSOP_DOWNLEVEL_FILTER_USERS, picker.DownlevelFilter);
            }
            string user = null, domain = null;
            // A name without @ gives false. A name with @ is split there into user and domain.
            Assert.False(ADPicker.GetCredentialsFromUPN(new object[] { "admin" }, ref user, ref domain));
            Assert.True(ADPicker.GetCredentialsFromUPN(new object[] { "admin@corp.local" }, ref user, ref domain));
            Assert.Equal("admin", user);
            Assert.Equal("corp.local", domain);
        }

        /// <summary>
        /// Serves itself for any service type, so the editor gets this object as its
        /// IWindowsFormsEditorService. DropDownControl hands the control to Edit at once instead of
        /// showing a drop-down, so the edits are in place when EditValue reads them back.
        /// </summary>
        private class EditorService : IServiceProvider, IWindowsFormsEditorService
        {
            public Action<Control> Edit;
            public object GetService(Type serviceType) { return this; }
            public void DropDownControl(Control control) { Edit(control); }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) { return DialogResult.None; }
        }

        [Fact]
        public void FlagsEditorEditsPickerFilter()
        {
            using (ADPicker picker = new ADPicker())
            {
                // The editor comes from the UplevelFilter property's descriptor.
                PropertyDescriptor property = TypeDescriptor.GetProperties(picker)["UplevelFilter"];
                UITypeEditor editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));
                EditorService service = new EditorService();
                service.Edit = c =>
                {
                    // The drop-down's first child is a checked list of flag names, with the
                    // current value's flags checked.
                    CheckedListBox list = (CheckedListBox)c.Controls[0];
                    Assert.True(list.GetItemChecked(list.Items.IndexOf("DSOP_FILTER_USERS")));
                    list.SetItemChecked(list.Items.IndexOf("DSOP_FILTER_COMPUTERS"), true);
                };

                // EditValue returns the flags checked in the list, and the result is written back
                // through the property.
                property.SetValue(picker, editor.EditValue(null, service, picker.UplevelFilter));

                Assert.Equal(adPickerUplevelFilter.DSOP_FILTER_USERS | adPickerUplevelFilter.DSOP_FILTER_COMPUTERS, picker.UplevelFilter);
            }
        }

        /// <summary>
        /// Wraps a StringBuilder and reaches it only through late-bound calls by member name.
        /// CloseObject has an empty body.
        /// </summary>
        private class WrappedBuilder : WrappedComObject
        {
            public WrappedBuilder() : base(new StringBuilder()) { }
            public void Append(object value) { InvokeMethod("Append", new object[] { value }); }
            public int Length { get { return (int)GetProperty("Length"); } set { SetProperty("Length", value); } }
            public string Text { get { return (string)InvokeMethod("ToString"); } }
            protected override void CloseObject(object obj) { }
        }

        /// <summary>
        /// The base constructor throws because its object can't be created. CreateObject stores the
        /// instance in Last first, so the test can reach the half-built wrapper.
        /// </summary>
        private class WrappedUnregistered : WrappedComObject
        {
            public static WrappedUnregistered Last;
            // Type.GetTypeFromProgID gives null for an unregistered ProgID.
            public WrappedUnregistered() : base((Type)null) { }
            protected override object CreateObject(Type type) { Last = this; return base.CreateObject(type); }
        }

        [Fact]
        public void WrappedObjectInvokesLateBoundAndUnwrapsArguments()
        {
            // A wrapper whose object cannot be created is finalized without an exception.
            Assert.ThrowsAny<Exception>(() => new WrappedUnregistered());
            // SuppressFinalize keeps the collector from finalizing the wrapper again after the
            // direct call below.
            GC.SuppressFinalize(WrappedUnregistered.Last);
            // Finalize is protected, so it is reached through reflection. Invoke would surface any
            // exception it raised.
            typeof(WrappedComObject).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(WrappedUnregistered.Last, null);

            using (WrappedBuilder inner = new WrappedBuilder())
            using (WrappedBuilder outer = new WrappedBuilder())
            {
                inner.Append("abc");
                // Passing a wrapper as an argument hands over the wrapped StringBuilder, so outer
                // gets inner's "abc". Cutting outer to 2 leaves "ab", while inner keeps its length
                // of 3.
                outer.Append(inner);
                outer.Length = 2;
                Assert.Equal("ab", outer.Text);
                Assert.Equal(3, inner.Length);
            }
        }
    }
}

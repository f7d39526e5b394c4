/*
 * Example caller: opens the weekly schedule dialog and the question dialog and prints what was chosen.
 */
using System;
using System.Windows.Forms;
using Cyleno.Common.UI;
using Cyleno.Common.UI.Controls.Scheduler;

namespace Example
{
    /// <summary>
    /// Runs two modal dialogs in turn. The schedule grid is printed only when its dialog returns
    /// OK, as seven lines of 24 digits read cell by cell, hour against day. The question dialog
    /// offers three buttons and its result is printed as is.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms dialogs need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The grid is read inside the using block, before the form is disposed.
            using (SchedulerForm form = new SchedulerForm(new ScheduleInfo()))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine("Schedule: cancelled");
                }
                else
                {
                    // One line a day, one digit an hour: 0 permitted, 1 denied.
                    for (int day = 0; day < 7; day++)
                    {
                        // Day 0 is DayOfWeek.Sunday, so the lines run Sunday to Saturday.
                        string hours = "";
                        for (int hour = 0; hour < 24; hour++)
                        {
                            hours += form.ScheduleInfo.GetIdOfCell(hour, (DayOfWeek)day);
                        }
                        // {0,-10} left-aligns the day name in ten characters so the digit columns
                        // line up, e.g. "Monday" gets four trailing spaces.
                        Console.WriteLine("{0,-10} {1}", (DayOfWeek)day, hours);
                    }
                }
            }

            QuestionFormSettings settings = new QuestionFormSettings();
            settings.Caption = "Backup";
            settings.Text = "Start the backup now?";
            settings.IconType = MessageBoxIcon.Question;
            settings.AnswerButtons.Add(new AnswerButton("Yes", Answer.Yes));
            settings.AnswerButtons.Add(new AnswerButton("No", Answer.No));
            settings.AnswerButtons.Add(new AnswerButton("Cancel", Answer.Cancel));
            using (QuestionForm question = new QuestionForm(settings, Answer.Cancel))
            {
                Console.WriteLine("Answer: " + question.ShowDialog());
            }
        }
    }
}

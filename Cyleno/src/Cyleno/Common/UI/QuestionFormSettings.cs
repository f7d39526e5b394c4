/*
 * What a QuestionForm shows: caption, text, icon, the answer buttons from left to right (one to
 * three, the last one answering Escape) and the "do not show again" option.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Cyleno.Common.UI
{
    public enum Answer
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }

    public class AnswerButton
    {
        private string m_text;
        private Answer m_answer;

        public AnswerButton(string text, Answer answer)
        {
            m_text = text;
            m_answer = answer;
        }

        public string Text
        { get { return m_text; } }

        public Answer Answer
        { get { return m_answer; } }
    }

    public class QuestionFormSettings
    {
        public class DoNotAskOptionInfo
        {
            public bool Visible;
        }

        public string Caption = string.Empty;
        public string Text = string.Empty;
        public MessageBoxIcon IconType = MessageBoxIcon.None;
        public List<AnswerButton> AnswerButtons = new List<AnswerButton>();
        public DoNotAskOptionInfo DoNotAskOption = new DoNotAskOptionInfo();
    }
}

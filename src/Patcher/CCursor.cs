namespace Patcher
{
    /// <summary>
    /// Constructing one switches to the wait cursor at once. Show and Hide calls should be kept in
    /// pairs, as Windows counts them.
    /// </summary>
    public class CCursor
    {
        public CCursor()
        {
            this.Show();
        }
        /// <summary>
        /// Makes the Hourglass pointer visisble
        /// </summary>
        public void Show()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            System.Windows.Forms.Cursor.Show();
        }

        /// <summary>
        /// Makes the Hourglass pointer disapear
        /// </summary>
        public void Hide()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            System.Windows.Forms.Cursor.Hide();
         }
    }
}

/*
 * Choices for placing approved submissions relative to the form.
 */
#region class ShowApprovedSubmissions


namespace belverex.DNN.Modules.Form
{
    public enum ShowApprovedSubmissions
    {
        /// <summary>
        /// Numbering starts at 1, so the default zero matches no member.
        /// </summary>
        NotAtAll = 1,
        AboveTheForm = 2,
        BelowTheForm = 3
    }
}

#endregion

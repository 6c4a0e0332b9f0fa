#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace belverex.DNN.Modules.Form.Business
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// Objekt zur Sortierung von FormSubmissions
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class SubmissionComparer : IComparer<FormSubmissionInfo>
    {
        #region Private Properties

        private String _sortExpression;

        #endregion

        #region Public Properties

        public String SortExpression
        {
            get { return _sortExpression; }
            set { _sortExpression = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="sortExpression">Feldnamen für die Sortierung</param>
        public SubmissionComparer(String sortExpression)
        {
            SortExpression = sortExpression;
        }

        /// <summary>
        /// Implementierung von IComparer
        /// </summary>
        /// <param name="x">Ein beliebiges FormSubmission-Objekt</param>
        /// <param name="y">Ein beliebiges FormSubmission-Objekt</param>
        /// <returns>Vergleich der Feldwerte; bei gleichen Werten absteigend nach Datum</returns>
        public int Compare(FormSubmissionInfo x, FormSubmissionInfo y)
        {
            // Values are found by label through GetValue and compared with String.CompareTo, which
            // is culture-sensitive. Equal values, including two empty ones when no item carries
            // the label, fall back to the date. Each comparison parses both submissions' XML
            // again.
            if (x.GetValue(SortExpression) == y.GetValue(SortExpression))
            {
                return y.FormSubmissionDate.CompareTo(x.FormSubmissionDate);
            }
            else return x.GetValue(SortExpression).CompareTo(y.GetValue(SortExpression));

        }
        #endregion
    }
}

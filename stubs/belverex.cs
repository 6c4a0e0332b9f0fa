// Stand-in for belverex.IO.FileTools and belverex.UI.WebControls.Validators.DateValidator, the
// maker's file helpers and date validator.
using System;
using System.IO;
using System.Web.UI.WebControls;

namespace belverex.IO
{
    public static class FileTools
    {
        public static string File2String(string path)
        {
            return File.ReadAllText(path);
        }

        public static void String2File(string content, string path)
        {
            File.WriteAllText(path, content);
        }
    }
}

namespace belverex.UI.WebControls.Validators
{
    /// <summary>Valid when the box is empty or holds a date; otherwise shows InvalidErrorMessage.</summary>
    public class DateValidator : BaseValidator
    {
        public string InvalidErrorMessage { get; set; }
        public string RequiredErrorMessage { get; set; }

        protected override bool EvaluateIsValid()
        {
            string value = GetControlValidationValue(ControlToValidate);
            ErrorMessage = InvalidErrorMessage;
            return string.IsNullOrEmpty(value) || DateTime.TryParse(value, out _);
        }
    }
}

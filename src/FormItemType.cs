/*
 * Lists the field kinds a form item can take, each with a fixed numeric code from 1 to 14.
 */
using DotNetNuke.Common.Utilities;


namespace belverex.DNN.Modules.Form
{
	#region -- Enumerations ----

	public enum FormItemType
	{
		TextBox = 1,
		TextArea = 2,
		DropDownList = 3,
		MultipleSelect = 4,
		Checkbox = 5,
		Label = 6,
		RadioButtonList = 7,
		EMailAddress = 8,
		WebSite = 9,
		Date = 10,
		SendTo = 11,
		FileUpload = 12,
		SendCopy = 13,
		Hidden = 14
	}

	#endregion
}

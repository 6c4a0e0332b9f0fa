/*
 * Enumerations for form display choices: button style, link target, extra-item placement,
 * required-field marker and rendering method.
 */
namespace belverex.DNN.Modules.Form
{
	#region -- Enumerations ----

	/// <summary>
	/// Like every enum here, numbering starts at 1, so a zero default names no member.
	/// </summary>
	public enum SubmitButtonsAppearance
	{
		Link = 1,
		Button = 2,
		CommandButton = 3
	}

	public enum LinkTarget
	{
		None = 1,
		Blank = 2,
		Self = 3,
		Parent = 4,
		Top = 5
	}

	public enum ShowAdditionalItems
	{
		NotAtAll = 1,
		AboveTheForm = 2,
		BelowTheForm = 3
	}

	public enum RequiredFieldMarkerType
	{
		StandardIcon = 1,
		Asterisk = 2,
		OtherIcon = 3,
		OtherText = 4,
		None = 5
	}

	public enum RenderingMethod
	{
		Default = 1,
		GridView = 2,
		XSL = 3
	}
	#endregion
}

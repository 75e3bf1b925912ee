namespace NorreTo.Game.Controls
{
	/// <summary>
	/// Describes the kind of text a text box asks the keyboard for.
	/// </summary>
	public enum TextInputType
	{
		/// <summary>
		/// Plain text.
		/// </summary>
		Text,

		/// <summary>
		/// Digits.
		/// </summary>
		Number,

		/// <summary>
		/// An e-mail address.
		/// </summary>
		Email,
	}
}

using System;

namespace NorreTo.Game
{
	/// <summary>
	/// A step of an <see cref="Animation"/>, which calls <paramref name="completionAction"/> when it has finished.
	/// </summary>
	/// <param name="completionAction">The action to call when the step has finished.</param>
	public delegate void AnimationAction(Action completionAction);
}

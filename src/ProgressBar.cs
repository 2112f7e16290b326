/*
 * Declares UpdateProgress, a delegate type taking no arguments and returning nothing.
 */
namespace UiSmartphone
{
	public delegate void UpdateProgress();
}

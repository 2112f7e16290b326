namespace UiSmartphone
{
	// Define the event handler delegate for active token value changes
	internal delegate void ActiveTokenChangedHandler(object sender);
}

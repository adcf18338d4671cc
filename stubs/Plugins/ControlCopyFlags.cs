// Stands in for the GUI kit (EZ GUI): what a control's Copy takes over from another.
[System.Flags]
public enum ControlCopyFlags
{
	Appearance = 1,
	Settings = 2,
	All = Appearance | Settings
}

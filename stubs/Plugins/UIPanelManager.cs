// Stands in for the GUI kit (EZ GUI): the panel manager; the game uses only its names for the
// transitions of a panel.
public class UIPanelManager : UIPanelBase
{
	public enum SHOW_MODE
	{
		BringInForward,
		DismissForward
	}
}

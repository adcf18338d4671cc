// Stands in for the GUI kit (EZ GUI): a panel, brought in and dismissed as UIPanelBase does.
public class UIPanel : UIPanelBase
{
}

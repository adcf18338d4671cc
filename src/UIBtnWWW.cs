/*
 * Makes a button that opens a fixed web address in response to input. Input first goes through the
 * base button. If the control is enabled and visible and the event matches whenToInvoke, DoURL is
 * scheduled after the delay. DoURL opens URL only when the device reports some network
 * reachability, and Copy carries URL across along with the base settings.
 */
using UnityEngine;

[AddComponentMenu("EZ GUI/Controls/Weblink Button")]
/// <summary>
/// UIBtnWWW
/// Handled WWW url:loads a specified webpage
/// </summary>
public class UIBtnWWW : UIButton
{
	/// <summary>
	/// Passed unchanged to Application.OpenURL; nothing here checks that it is set.
	/// </summary>
	public string URL;							// web address to load
	
	override public void OnInput(ref POINTER_INFO ptr) // call this function for the UIBUtton Animations
	{
		if (deleted)
			return;
		
		// Called before the enabled check, so the base button handles this event even for disabled
		// or hidden buttons.
		base.OnInput(ref ptr);  // code necessary for the UIBtnWWW, call OnInput() from the button class since this is what handles our input and animations
		
		// don't accept input if our sprite is hidden
		if (m_controlIsEnabled == false || IsHidden() == true)
			return;

		// Invoke finds DoURL by its name string, so renaming that method stops the link opening
		// without any compile error.
		if (ptr.evt == whenToInvoke) 
			Invoke("DoURL", delay);							// call our URL function with specified delay (if any)
	} // OnInput()
    
	protected void DoURL() // call an URL , defined internally as web
	{
		// When no network is reachable, the press does nothing and gives no feedback.
		if (Application.internetReachability != NetworkReachability.NotReachable)
			Application.OpenURL(URL);
	} // DoURL()

    /// <summary>
    /// Copies another UIBtnWWW instance's properties to this UIBtnWWW instance. 
    /// Defaults to copying everything.
    /// </summary>
    /// <param name="s">The UIBtnWWW instance that this instance will copy</param>
    public override void Copy(SpriteRoot s)
    {
        Copy(s, ControlCopyFlags.All);
    }

    /// <summary>
    /// Copies another UIBtnWWW instance's properties to this UIBtnWWW instance
    /// </summary>
    /// <param name="s">The UIBtnWWW instance that this instance will copy</param>
    /// <param name="flags">Flags specifying what data is to be copied</param>
    public override void Copy(SpriteRoot s, ControlCopyFlags flags)
    {
        base.Copy(s, flags);

        // Base settings are copied from any sprite, but URL only from another UIBtnWWW.
        if (!(s is UIBtnWWW))
            return;

        UIBtnWWW itemToCopy = (UIBtnWWW)s;

        // URL counts as a setting, so it is copied only when every Settings flag bit is present.
        if ((flags & ControlCopyFlags.Settings) == ControlCopyFlags.Settings) {
            URL = itemToCopy.URL;
        }
    }

    /// <summary>
    ///  Creates a new UIBtnWWW and attaches it to a new GameObject with default settings.
    /// </summary>
    /// <param name="name">The name of the GameObject that will be created.</param>
    /// <param name="pos">The Vector3 position of where the new UIBtnWWW will be placed.</param>
    /// <returns>The newly-created UIBtnWWW instance.</returns>
    public static UIBtnWWW Create( string name, Vector3 pos )
    {
        // Created at the origin, then moved to pos; rotation stays default.
        UIBtnWWW btn = new GameObject( name ).AddComponent( typeof( UIBtnWWW ) ) as UIBtnWWW;
        btn.transform.position = pos;
        return btn;
    }

    /// <summary>
    /// Creates a new UIBtnWWW and attaches it to a new GameObject with default settings.
    /// </summary>
    /// <param name="name">The name of the GameObject that will be created.</param>
    /// <param name="pos">The Vector3 position of where the new UIBtnWWW will be placed.</param>
    /// <param name="rotation">Rotation of the new UIBtnWWW.</param>
    /// <returns>The newly-created UIBtnWWW instance.</returns>
    public static UIBtnWWW Create( string name, Vector3 pos, Quaternion rotation )
    {
        UIBtnWWW btn = new GameObject( name ).AddComponent( typeof( UIBtnWWW ) ) as UIBtnWWW;
        btn.transform.position = pos;
        // Same as the two-argument overload, with the rotation also applied.
        btn.transform.rotation = rotation;
        return btn;
    }
} // end of class UIBtnWWW

// Purpose: 
// Action buttons set the UIManager's ray state when they are held or invoked.

using UnityEngine;

/// <summary>
/// UIActionBtn
/// </summary>
[AddComponentMenu("EZ GUI/Controls/Action Button")]
public class UIActionBtn : UIButton
{
	// override this function inherited from the UIButton(if you don't callt the parent function, the UIBUtton animations will not work!) 
	public override void OnInput(ref POINTER_INFO ptr)
	{
		// A deleted control ignores input completely, without passing it to the base button.
		if (deleted)
			return;
		
		// don't accept input if our sprite is hidden
		if (m_controlIsEnabled == false || IsHidden() == true)
		{
			// Disabled or hidden buttons still hand the event to the base button but never change
			// the ray state.
			base.OnInput(ref ptr);
			return;
		}
			
		// repeat while button is held
		if (repeat)
		{
			// With repeat set, every input event rewrites the ray state: Constant while the
			// control is ACTIVE, Inactive otherwise, so it follows the button being held and
			// released.
			UIManager.instance.RayActive = (controlState == CONTROL_STATE.ACTIVE) ? UIManager.RAY_ACTIVE_STATE.Constant : UIManager.RAY_ACTIVE_STATE.Inactive;
		}
		else if (ptr.evt == whenToInvoke)
		{
			// Without repeat, only the event configured as whenToInvoke sets a Momentary ray
			// state; other events leave it as it was.
			UIManager.instance.RayActive = UIManager.RAY_ACTIVE_STATE.Momentary;
		}
		
		base.OnInput(ref ptr);
	} // OnInput()

    /// <summary>
    ///  Creates a new Action Button and attaches it to a new GameObject with default settings.
    /// </summary>
    /// <param name="name">The name of the GameObject that will be created.</param>
    /// <param name="pos">The Vector3 position of where the new UIActionBtn will be placed.</param>
    /// <returns>The newly-created UIActionBtn instance.</returns>
    public static UIActionBtn Create( string name, Vector3 pos )
    {
        UIActionBtn btn;

        // The GameObject is created at the origin with default rotation, then moved to pos.
        btn = (UIActionBtn)(new GameObject( name ) ).AddComponent( typeof( UIActionBtn ) );
        btn.transform.position = pos;

        return btn;
    }

    /// <summary>
    /// Creates a new Action Button and attaches it to a new GameObject with default settings.
    /// </summary>
    /// <param name="name">The name of the GameObject that will be created.</param>
    /// <param name="pos">The Vector3 position of where the new UIActionBtn will be placed.</param>
    /// <param name="rotation">Rotation of the new UIActionBtn.</param>
    /// <returns>The newly-created UIActionBtn instance.</returns>
    public static UIActionBtn Create( string name, Vector3 pos, Quaternion rotation )
    {
        UIActionBtn btn;

        btn = (UIActionBtn)(new GameObject( name ) ).AddComponent( typeof( UIActionBtn ) );
        btn.transform.position = pos;
        // Same as the two-argument overload, with the rotation also applied.
        btn.transform.rotation = rotation;

        return btn;
    }
} // class UIActionBtn

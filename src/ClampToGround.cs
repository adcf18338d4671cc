using UnityEngine;

[ExecuteInEditMode]
public class ClampToGround : MonoBehaviour
{
	[SerializeField]
    private float _groundHeight = 0.01f;

	// Use this for initialization
	private void Awake ()
	{
		Clamp();	
	}
	
	// Update is called once per frame
	private void Update ()
	{
		Clamp();
	}

	private void Clamp()
	{
		Vector3 position = transform.position;

		position.y = _groundHeight;

		transform.position = position;
	}
}

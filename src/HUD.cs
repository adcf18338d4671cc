/*
 * A local player's heads-up display, drawn by its own camera: the player's health and the ammo of the
 * weapon in hand, a generic message for a few seconds (an [ICON] in its text marks where a copy of
 * the given sprite goes), the tutorial's instruction text, the boss health bar, the radio dialog, the
 * damage indicators (flashing while the player is downed) and the on-screen controls.
 */
using UnityEngine;

public class HUD : MonoBehaviour
{
	[SerializeField] SpriteText _healthText;
	[SerializeField] SpriteText _ammoText;
	[SerializeField] SpriteText _messageText;
	[SerializeField] SpriteText _instructionText;
	[SerializeField] GameObject _bossHealthBar;
	[SerializeField] Transform _bossHealthFill;
	[SerializeField] float _messageDuration = 2f;
	[SerializeField] SpriteBase _healthIcon;
	[SerializeField] DamageIndicator _damageIndicator;
	[SerializeField] TouchScreenInput _touchScreenInput;
	[SerializeField] NSDialogSystem _dialogSystem;

	float _messageTimeLeft;
	GameObject _messageIcon;

	public int playerIndex { get; set; }
	public Player player { get; set; }
	public SpriteBase healthIcon { get { return _healthIcon; } }
	public DamageIndicator damageIndicator { get { return _damageIndicator; } }
	public TouchScreenInput touchScreenInput { get { return _touchScreenInput; } }
	public NSDialogSystem dialogSystem { get { return _dialogSystem; } }

	void Awake()
	{
		_messageText.Text = string.Empty;
		_instructionText.Text = string.Empty;
		_bossHealthBar.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		EnableHUDCamera(true);
	}

	public void EnableHUDCamera(bool enable)
	{
		camera.enabled = enable;
	}

	public void ShowGenericMessage(string message)
	{
		ShowGenericMessage(message, null);
	}

	public void ShowGenericMessage(string message, SpriteBase icon)
	{
		if (_messageIcon != null)
		{
			Destroy(_messageIcon);
		}

		int iconIndex = message.IndexOf("[ICON]");
		_messageText.Text = message.Replace("[ICON]", "  ");
		if (icon != null && iconIndex >= 0)
		{
			_messageIcon = Instantiate(icon.gameObject) as GameObject;
			_messageIcon.transform.parent = _messageText.transform;
			_messageIcon.transform.position = _messageText.GetInsertionPointPos(iconIndex);
		}
		_messageTimeLeft = _messageDuration;
	}

	public void ShowInstructionText(string message)
	{
		_instructionText.Text = Language.Get(message);
	}

	public void HideInstructionText()
	{
		_instructionText.Text = string.Empty;
	}

	public void ShowBossHealthBar()
	{
		_bossHealthBar.SetActive(true);
	}

	public void HideBossHealthBar()
	{
		_bossHealthBar.SetActive(false);
	}

	public void SetBossHealth(float fraction)
	{
		_bossHealthFill.localScale = new Vector3(fraction, 1f, 1f);
	}

	void Update()
	{
		if (_messageTimeLeft > 0f)
		{
			_messageTimeLeft -= Time.deltaTime;
			if (_messageTimeLeft <= 0f)
			{
				_messageText.Text = string.Empty;
				if (_messageIcon != null)
				{
					Destroy(_messageIcon);
				}
			}
		}

		if (player != null)
		{
			_healthText.Text = Mathf.Max(0, -Mathf.FloorToInt(-player.actorHealth.health)).ToString();
			_ammoText.Text = player.currentWeapon != null ? player.inventory.GetAmmoCount(player.currentWeapon).ToString() : string.Empty;
			if (player.actorHealth.isDowned)
			{
				_damageIndicator.FlashAll();
			}
		}
	}
}

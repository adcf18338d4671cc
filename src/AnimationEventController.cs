/*
 * Adds timed events to named clips of an Animation. Start converts each event's time to seconds
 * and fills in defaults, GetEventsForClip hands out a clip's events, and sound events go through
 * PlaySound to SoundController.
 */
using UnityEngine;

public class AnimationEventController : MonoBehaviour
{
    [SerializeField]
    private Animation subject;
    
    [SerializeField]
    private AnimationEventGroup[] _eventGroups;
	
    private Animation _animation;
	
	private void Awake()
	{
		_animation = subject;
	}
	
	private void Start()
	{
		foreach(AnimationEventGroup eventGroup in _eventGroups)
		{
			AnimationClip clip = _animation.GetClip(eventGroup.clipName);
			
			if(clip == null)
			{
				DebugUtils.LogWarning("Unable to find animation clip named: " + eventGroup.clipName);
				continue;
			}

			foreach(AddedAnimationEvent _event in eventGroup.events)
			{
				// eventTime is read as seconds.frames with two frame digits, so 1.12 at 30 fps
				// becomes 1 + 12/30 = 1.4 seconds; the result is written back into the shared
				// event objects.
				float eventTimeInt = Mathf.FloorToInt(_event.eventTime);
				float eventTimeFrames = (_event.eventTime - eventTimeInt) * 100;
				_event.eventTime = eventTimeInt + eventTimeFrames / clip.frameRate;
				
				if(_event.eventType == AddedAnimationEvent.AddedEventType.SoundEffect)
				{
					// Sound events call PlaySound with stringParameter as the sound event name;
					// with no target set they reach this controller's own object.
					_event.functionName = "PlaySound";
				}
				
				if(_event.targetObject == null)
				{
					_event.targetObject = gameObject;
				}
			}
		}
	}
	
    public AddedAnimationEvent[] GetEventsForClip(string clipName)
    {
		foreach(AnimationEventGroup eventGroup in _eventGroups)
		{
            if(eventGroup.clipName == clipName)
            {
				// Returns the first group with a matching name; null when none matches.
				return eventGroup.events;
            }
        }
		
		return null;
    }
    
	public void PlaySound(string soundEvent)
	{
		if (SoundController.hasInstance)
			SoundController.FireEvent(soundEvent);
	}
	
    [System.Serializable]
    public class AnimationEventGroup
    {
		public string clipName;
		public AddedAnimationEvent[] events;
	}

    [System.Serializable]
    public class AddedAnimationEvent
    {
        public enum AddedEventType
        {
            SoundEffect,
            FunctionCall,
        }

        public AddedEventType eventType;
        public float eventTime;
        public string stringParameter;
        public string functionName;
        public GameObject targetObject;

        public void FireEvent()
        {
            // Sent with DontRequireReceiver, so a target lacking the method is ignored.
            if (targetObject != null && functionName != string.Empty)
                targetObject.SendMessage(functionName, stringParameter, SendMessageOptions.DontRequireReceiver);
        }
    }
}

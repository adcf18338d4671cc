/*
 * Empty singleton behaviour that adds nothing to SingletonBehaviour.
 */
using UnityEngine;

public class PickupManager : SingletonBehaviour<PickupManager> {

}

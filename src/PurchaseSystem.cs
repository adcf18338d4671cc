using UnityEngine;

/// <summary>A base system for interfacing with platform specific APIs handling purchases</summary>
public static class PurchaseSystem
{
    private static PurchaseSystemBase _instance = null;
    /// <summary>The registered instance of the purchase system</summary>
    public static PurchaseSystemBase instance { get { return _instance; } }

    /// <summary>True if an instance of the purchase system has been registered</summary>
    public static bool hasInstance { get { return _instance != null; } }

    /// <summary>Registers a specific implementation of the purchase system</summary>
    public static void RegisterSystem(PurchaseSystemBase system)
    {
        // Check if we already have a store system and if the platform is supported
        if (_instance == null && system.isSupported)
        {
            // Register platform instance
            _instance = system;

            // Load up product data
            if (PurchaseDatabase.hasInstance)
            {
                PurchaseDatabase.instance.LoadProducts();
            }

            // Perform initialisation of the registered system
            system.Initialise();
        }
    }
}

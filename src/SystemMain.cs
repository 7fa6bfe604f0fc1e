// ----------------------------------------------------------------------------
// Namespaces
// ----------------------------------------------------------------------------
using System.Collections.Generic;
using UnityEngine;
// ----------------------------------------------------------------------------


public class SystemMain : Singleton<SystemMain> 
{
	// ----------------------------------------------------------------------------
	// Serialized variables
	// ----------------------------------------------------------------------------
	[SerializeField] private List<Component> m_systems;

	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Monobehavior functions
	// ----------------------------------------------------------------------------
	private void Awake()
	{
		// If the shared instance is already set, this duplicate destroys its whole GameObject
		// before spawning anything, so systems are not cloned twice.
		if(m_instance != null)
		{
			Destroy(gameObject);
			return;
		}

		SetSingleton();
		// Keeps this object, and the systems parented under it, across scene loads.
		DontDestroyOnLoad(this);

		OnGameStart();
	}

	private void OnGameStart()
	{
		foreach(var each in m_systems)
		{
			// Clones each listed component's whole GameObject. The name is copied over to drop
			// Unity's "(Clone)" suffix, and parenting keeps the world position.
			var newSystem = Instantiate<GameObject>(each.gameObject).transform;
			newSystem.name = each.name;
			newSystem.SetParent(transform, true);
		}
	}

	private void Start()
	{

	}

	private void Update()
	{
	}
	// ----------------------------------------------------------------------------
}

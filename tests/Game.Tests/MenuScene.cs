using System;
using System.Reflection;
using UnityEngine;

// The test-side build of what the menus scene holds.
public static class MenuScene
{
	// A scene object carrying the script; every widget field the scene would set gets an object of its own (a button
	// its label), and the object wakes up once they are set.
	public static Component Add(Type type, GameObject parent)
	{
		GameObject go = new GameObject(type.Name);
		go.SetActive(false);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		Component script = type == typeof(Transform) ? go.transform : go.AddComponent(type);
		if (script is UIButton)
		{
			go.AddComponent<UILabel>();
		}
		foreach (FieldInfo field in type.GetFields())
		{
			if (field.GetValue(script) != null || field.FieldType.IsAbstract || field.FieldType == typeof(Transform)
				|| typeof(BaseScreen).IsAssignableFrom(field.FieldType))
			{
				continue;
			}
			if (field.FieldType == typeof(GameObject))
			{
				field.SetValue(script, Add(typeof(Transform), go).gameObject);
			}
			else if (typeof(Component).IsAssignableFrom(field.FieldType))
			{
				field.SetValue(script, Add(field.FieldType, go));
			}
		}
		go.SetActive(true);
		return script;
	}

	// What the menus scene holds: the scene controller on the menus camera, with its car position, and the menu
	// manager over the career background and the screens. The car models it shows are prefabs in Resources: out of
	// the scene (under an inactive holder), while their clones wake up.
	public static MenuManager Build(params Type[] screens)
	{
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		Car car = new GameObject("Car").AddComponent<Car>();
		car.transform.parent = prefabs.transform;
		car.frontWheels = new Transform[] { Add(typeof(Transform), car.gameObject).transform, Add(typeof(Transform), car.gameObject).transform };
		car.gameObject.AddComponent<CarSoundController>().engineSounds = new CarSoundController.EngineSound[0];
		foreach (string name in GameDatabase.Instance.Vehicles.VehicleNames)
		{
			PlayerLoop.Assets["Cars/" + GameDatabase.Instance.Vehicles[name].model] = car.gameObject;
		}

		MenusSceneController scene = (MenusSceneController)Add(typeof(MenusSceneController), null);
		scene.gameObject.AddComponent<Camera>();
		scene.gameObject.AddComponent<DepthOfField34>();
		scene.carPositions = new Transform[] { Add(typeof(Transform), scene.gameObject).transform };
		scene.initialCameraPosition = Add(typeof(Transform), scene.gameObject).transform;

		MenuManager menus = new GameObject("Menus").AddComponent<MenuManager>();
		Add(typeof(NGUICareerBackgroundScreen), menus.gameObject);
		foreach (Type screen in screens)
		{
			Add(screen, menus.gameObject);
		}
		return menus;
	}
}

/*
 * Saved game data, one XML file each under Application.persistentDataPath: numbered slots
 * ("Slot<n>.xml") and the records named by SaveType ("<name>.xml"), so the two never share a file.
 * Loading gives null when the file is missing or cannot be read back as T.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Framework
{
	public static class SaveSystem
	{
		public static bool SaveSlotUsed(int slot)
		{
			return File.Exists(SlotPath(slot));
		}

		public static T LoadGameData<T>(int slot)
		{
			return Load<T>(SlotPath(slot));
		}

		public static T LoadGameData<T>(SaveType type)
		{
			return Load<T>(TypePath(type));
		}

		public static void SaveGameData<T>(int slot, T data)
		{
			Save(SlotPath(slot), data);
		}

		public static void SaveGameData<T>(SaveType type, T data)
		{
			Save(TypePath(type), data);
		}

		public static void ClearGameData(int slot)
		{
			File.Delete(SlotPath(slot));
		}

		static string SlotPath(int slot)
		{
			return Path.Combine(Application.persistentDataPath, "Slot" + slot + ".xml");
		}

		static string TypePath(SaveType type)
		{
			return Path.Combine(Application.persistentDataPath, type + ".xml");
		}

		static void Save<T>(string path, T data)
		{
			using (FileStream stream = File.Create(path))
				new XmlSerializer(typeof(T)).Serialize(stream, data);
		}

		static T Load<T>(string path)
		{
			if (!File.Exists(path))
				return default(T);
			try
			{
				using (FileStream stream = File.OpenRead(path))
					return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not read " + Path.GetFileName(path) + ": " + e.Message);
				return default(T);
			}
		}
	}
}

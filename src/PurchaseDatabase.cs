/*
 * The products the game sells, by id, read by LoadProducts from Resources/Products (one
 * "id<tab>type<tab>price<tab>description" a line). On waking it offers its platform's store to
 * PurchaseSystem, which takes it only where it runs (the dummy store runs in the editor alone).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PurchaseDatabase : SingletonBehaviour<PurchaseDatabase>
{
	public const string fullGameProduct = "full_game";

	public class Product
	{
		public enum Type
		{
			NonConsumable
		}

		public string id;
		public Type type;
		public string price;
		public string description;
	}

	public Dictionary<string, Product> products = new Dictionary<string, Product>();

	public override void Awake()
	{
		base.Awake();
		DummyPurchaseSystem.CreateSystem();
	}

	public void LoadProducts()
	{
		products.Clear();
		TextAsset list = Resources.Load("Products", typeof(TextAsset)) as TextAsset;
		foreach (string line in list.text.Split('\n'))
		{
			string[] fields = line.TrimEnd('\r').Split('\t');
			if (fields.Length == 4)
				products[fields[0]] = new Product { id = fields[0], type = (Product.Type)Enum.Parse(typeof(Product.Type), fields[1]), price = fields[2], description = fields[3] };
		}
	}
}

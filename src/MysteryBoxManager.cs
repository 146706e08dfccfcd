using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A prize box and what it holds.
/// </summary>
public class MysteryBox {
	public string id;
	public CollectibleClass boxClass;
	public int cash;
	public int premium;
	public int energy;
}

/// <summary>
/// The mystery boxes, read from the mystery box data (id,class,cash,premium,energy).
/// </summary>
public class MysteryBoxManager : MonoBehaviour {
	public static MysteryBoxManager Instance;

	List<MysteryBox> _boxes;

	void Awake() {
		Instance = this;
	}

	List<MysteryBox> Boxes {
		get {
			if (_boxes == null) {
				_boxes = new List<MysteryBox>();
				foreach (string[] c in DataRows.Read(TextAssetManager.Instance.MYSTERYBOX_DATA.text, 5)) {
					_boxes.Add(new MysteryBox { id = c[0], boxClass = (CollectibleClass)Enum.Parse(typeof(CollectibleClass), c[1]),
						cash = int.Parse(c[2]), premium = int.Parse(c[3]), energy = int.Parse(c[4]) });
				}
			}
			return _boxes;
		}
	}

	/// <summary>One of the boxes of that class, picked at random; null when there is none.</summary>
	public MysteryBox GetBoxFromClass(CollectibleClass boxClass) {
		List<MysteryBox> boxes = Boxes.Where(b => b.boxClass == boxClass).ToList();
		return boxes.Count == 0 ? null : boxes[UnityEngine.Random.Range(0, boxes.Count)];
	}
}

using UnityEngine;

/// <summary>
/// Dresses a horse model in a horse's coat: the hybrid coat (with its colour) when it has one and
/// that is wanted, else its colour's coat.
/// </summary>
public class HorseTextureHelper : MonoBehaviour {
	public void SetUserHorseTextures(Horse horse, bool useHybridTexture = true) {
		bool hybrid = useHybridTexture && !string.IsNullOrEmpty(horse.hybridtexturetwo);
		Texture2D coat = RenmeTec.AssetLoader.Load<Texture2D>("Horses/" + (hybrid ? horse.hybridtexturetwo : horse.horsecolor));
		if (coat == null) {
			Logger.Error("No coat texture for " + horse.name);
			return;
		}
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) {
			r.material.mainTexture = coat;
			r.material.color = hybrid ? horse.hybridColorMod : Color.white;
		}
	}
}

/// <summary>
/// The blanket laid over the winner in the winner's circle.
/// </summary>
public class HorseBlanketAnimHelper : MonoBehaviour {
	public Renderer Blanket;

	public void Show(Texture2D blanketTexture) {
		Blanket.material.mainTexture = blanketTexture;
		Blanket.gameObject.SetActive(true);
	}
}

/// <summary>
/// Poses a horse model.
/// </summary>
public class HorseAnimationHelper : MonoBehaviour {
	public string Pose { get; private set; }

	/// <summary>Stands the horse still in its idle pose.</summary>
	public void GoToFrozenIdle() {
		Pose = "FrozenIdle";
	}
}

/// <summary>
/// Medals compare by order: a larger value is a better medal.
/// </summary>
[System.Serializable]
public enum Medal {
	NONE = 0,
	BRONZE = 1,
	SILVER = 2,
	GOLD = 3,
	PLATINA = 4
}

public static class MedalExtensions {
	// シェア文に使う表示名
	public static string displayName(this Medal medal) {
		switch (medal) {
		case Medal.BRONZE:
			return "Bronze";
		case Medal.SILVER:
			return "Silver";
		case Medal.GOLD:
			return "Gold";
		case Medal.PLATINA:
			return "Platinum";
		default:
			return string.Empty;
		}
	}
}

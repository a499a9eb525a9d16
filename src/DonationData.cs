/*
 * Plain record of a donation's id, sender id, icon and icon address, with static key names for its
 * fields.
 */
using UnityEngine;

public class DonationData {
	public string ID = "";
	public Texture icon = null;
	public string fromID = "";
	public string iconURL = "";
	
	public static string ID_KEY = "id";
	public static string AMOUNT_KEY = "amn";
	public static string FROM_KEY = "from";
	public static string Desc_KEY = "desc";
}

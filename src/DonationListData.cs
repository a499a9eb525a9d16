/*
 * The constructor and LoadAndSync have empty bodies, so calling either has no effect.
 */
using UnityEngine;

public class DonationListData {
	
	
	public DonationListData() {
		
	}
	
	public void LoadAndSync() {
	
	}
}

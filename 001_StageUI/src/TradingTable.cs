/*
 * Scene component that only carries a zone id set in the inspector.
 */
using UnityEngine;

public class TradingTable : MonoBehaviour { 
	public int ZoneId;
}

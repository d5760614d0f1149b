// Stand-in for ExitGames' Hashtable: a System.Collections.Hashtable (null for a missing key, DictionaryEntry enumeration).
namespace ExitGames.Client.Photon {
	public class Hashtable : System.Collections.Hashtable {
	}
}

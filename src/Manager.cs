using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Manager persistente entre escenas.
/// </summary>
public class Manager : MonoBehaviour
{
	// Vuelve a la escena del menú (popUp final de las partidas).
	public void Menu()
	{
		SceneManager.LoadScene("Menu");
	}
}

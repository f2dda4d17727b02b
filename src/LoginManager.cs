using UnityEngine;

public class LoginManager : MonoBehaviour
{
	// true cuando el jugador ha entrado con su cuenta; lo pone la pantalla de login.
	public static bool isLogin;
}

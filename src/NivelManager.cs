using UnityEngine;

// Ranking por niveles; RankingManager lo activa al abrir la pestaña de niveles.
public class NivelManager : MonoBehaviour
{
}

using UnityEngine;

// Ranking por materias; RankingManager lo activa al abrir la pestaña de materias.
public class CategoryManager : MonoBehaviour
{
}

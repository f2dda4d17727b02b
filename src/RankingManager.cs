/*
 * Switches which ranking view is on screen. There are three top-level tabs (general, by subject,
 * by level), and the subject and level tabs each have their own sub-tabs. Every view is one
 * content object plus one background Image. Each selection method first hides every entry in
 * ArrayImages and ArrayFondos except the chosen pair, then turns that pair on. The arrays must
 * therefore list every content object and background, or an unlisted one stays visible after
 * switching. Start opens the general view.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankingManager : MonoBehaviour 
{
	/// <summary>
	/// The two sub-tab button panels; at most one is shown at a time, and General hides both.
	/// </summary>
	public GameObject scrollRectObject, PanelMateriasButtons, PanelNivelesButtons;
	public Button general, materia, materiaEF, nivel, nivelPrincipiante;
	public Color colorSelect,colorDeSelect;

	[Header("Contenidos")]
	public GameObject imageGeneral;
	// Materias
	public GameObject imageMateriaEF;
	public GameObject imageMateriaFP;
	public GameObject imageMateriaFM;
	public GameObject imageMateriaIN;
	public GameObject imageMateriaEI;
	// Niveles
	public GameObject imageNivelPrincipiante;
	public GameObject imageNivelAprendiz;
	public GameObject imageNivelEspecialista;
	public GameObject imageNivelExperto;
	public GameObject imageNivelMaestro;
	// Array
	public GameObject[] ArrayImages;

	public Image fondoGeneral, 
	fondoMateriaEF, fondoMateriaFP, fondoMateriaFM, fondoMateriaIN, fondoMateriaEI, 
	fondoNivelPrincipiante, fondoNivelAprendiz, fondoNivelEspecialista, fondoNivelExperto, fondoNivelMaestro;

	/// <summary>
	/// Must hold the same backgrounds as the individual fondo fields; apagarFondos only turns off
	/// what is listed here.
	/// </summary>
	public Image[] ArrayFondos;
	public CategoryManager categoryManager;
	public NivelManager nivelManager;

	void Awake()
	{

	}
	
	void Start()
	{
		scrollRectObject.SetActive (true);
		// Select only gives the button its selected highlight and does not run its click handler,
		// so the general content is switched on explicitly below.
		general.Select();
		apagarImages (imageGeneral);
		apagarFondos (fondoGeneral);
		imageGeneral.SetActive (true);
		fondoGeneral.enabled = true;
	}

	// General
	//=============================================================================================
	public void General(){
		PanelMateriasButtons.SetActive (false);
		PanelNivelesButtons.SetActive (false);
		apagarImages (imageGeneral);
		apagarFondos (fondoGeneral);

		imageGeneral.SetActive (true);
		fondoGeneral.enabled = true;

	}

	// Materias
	//=============================================================================================
	public void Materia(){
		// Turns on the subject component the first time this tab opens; nothing here turns it off
		// again.
		categoryManager.enabled = true;
		PanelNivelesButtons.SetActive (false);
		PanelMateriasButtons.SetActive (true);
		// Select below does not fire the click event, so the first subject view is opened by
		// calling MateriaEF directly.
		MateriaEF ();
		materiaEF.Select();
	}

	public void MateriaEF(){
		apagarImages (imageMateriaEF);
		apagarFondos (fondoMateriaEF);
		imageMateriaEF.SetActive (true);
		fondoMateriaEF.enabled = true;
	}

	public void MateriaFP(){
		apagarImages (imageMateriaFP);
		apagarFondos (fondoMateriaFP);
		imageMateriaFP.SetActive (true);
		fondoMateriaFP.enabled = true;
	}

	public void MateriaFM(){
		apagarImages (imageMateriaFM);
		apagarFondos (fondoMateriaFM);
		imageMateriaFM.SetActive (true);
		fondoMateriaFM.enabled = true;
	}

	public void MateriaIN(){
		apagarImages (imageMateriaIN);
		apagarFondos (fondoMateriaIN);
		imageMateriaIN.SetActive (true);
		fondoMateriaIN.enabled = true;
	}

	public void MateriaEI(){
		apagarImages (imageMateriaEI);
		apagarFondos (fondoMateriaEI);
		imageMateriaEI.SetActive (true);
		fondoMateriaEI.enabled = true;
	}

	// Niveles
	//=============================================================================================
	public void Nivel(){
		nivelManager.enabled = true;
		PanelMateriasButtons.SetActive (false);
		PanelNivelesButtons.SetActive (true);
		NivelPrincipiante ();
		nivelPrincipiante.Select();
	}
	
	public void NivelPrincipiante(){
		apagarImages (imageNivelPrincipiante);
		apagarFondos (fondoNivelPrincipiante);
		imageNivelPrincipiante.SetActive (true);
		fondoNivelPrincipiante.enabled = true;
	}
	
	public void NivelAprendiz(){
		apagarImages (imageNivelAprendiz);
		apagarFondos (fondoNivelAprendiz);
		imageNivelAprendiz.SetActive (true);
		fondoNivelAprendiz.enabled = true;
	}
	
	public void NivelEspecialista(){
		apagarImages (imageNivelEspecialista);
		apagarFondos (fondoNivelEspecialista);
		imageNivelEspecialista.SetActive (true);
		fondoNivelEspecialista.enabled = true;
	}
	
	public void NivelExperto(){
		apagarImages (imageNivelExperto);
		apagarFondos (fondoNivelExperto);
		imageNivelExperto.SetActive (true);
		fondoNivelExperto.enabled = true;
	}
	
	public void NivelMaestro(){
		apagarImages (imageNivelMaestro);
		apagarFondos (fondoNivelMaestro);
		imageNivelMaestro.SetActive (true);
		fondoNivelMaestro.enabled = true;
	}
	
	/// <summary>
	/// Compares by reference and leaves the match untouched, so it gets no OnDisable/OnEnable pair.
	/// An object not in the array means all entries are hidden. An unassigned entry throws.
	/// </summary>
	public void apagarImages(GameObject myImage){
		for(int a=0; a < ArrayImages.Length; a++ ){
			if ( ArrayImages[a] != myImage){
				ArrayImages[a].SetActive (false);
			}
		}
	}

	/// <summary>
	/// Disables only the Image component, so the background's GameObject and its children stay
	/// active.
	/// </summary>
	public void apagarFondos(Image myFondo){
		for(int a=0; a < ArrayFondos.Length; a++ ){
			if ( ArrayFondos[a] != myFondo){
				ArrayFondos[a].enabled = false;
			}
		}
	}
}

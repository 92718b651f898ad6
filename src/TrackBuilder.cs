using UnityEngine;

/// <summary>
/// Loads the saved track on Awake and then builds the roadside line meshes during the first frames
/// of Update.
/// </summary>
public class TrackBuilder : MonoBehaviour 
{
    public Transform visualTrackRoot = null;
    public Transform backgroundRoot;
    public Transform dynamicObjectsRoot = null;
    public Transform pickUpManager = null;
    public Transform checkpointsRoot;
    
    public Track logicTrack = null;
    public AITrack aiTrack = null;
    public StartGrid startGrid = null;
    public RaceManager raceManager = null;

    public GameObject leftRoadsideLineObj;
    public GameObject rightRoadsideLineObj;

    private EditorObjectsDataBase objectsDB = null; 


    private int frameCounter = 0;

    public EditorObjectsDataBase ObjectsDB { get { return objectsDB; } }


    void Awake()
    {
        // The database is filled once, then the track named in GameSetupInfo is loaded; a failed
        // load sends the player back to the menu.
        objectsDB = GameObject.FindObjectOfType(typeof(EditorObjectsDataBase)) as EditorObjectsDataBase;
        if (!objectsDB.DatabaseBuilt)
        {
            objectsDB.FillEditorObjects();
        }

        GameSetupInfo gsi = GameSetupInfo.Instance;
        bool success = LoadFromFile(gsi.TrackInfo.filename, gsi.TrackInfo.isDownloaded);
        if (!success)
        {
            raceManager.GoBackToMenu(RaceFinishReason.QuitThroughMenu);
        }
    }
    
    public bool LoadFromFile(string filename, bool isDownloaded)
    {
        LevelSerializer ser = new LevelSerializer( this );
        bool success = ser.LoadFromFile(filename, isDownloaded);
        if (success)
        {
            // The AI track and the grid position depend on the logic track that the serializer has
            // just filled, so they run only after a successful load.
            aiTrack.BuildFromLogicTrack(logicTrack);
            SetGridPosition(logicTrack.finishLine);
        }

        return success;
    }

    /// <summary>
    /// Places the grid behind the finish line, along the direction of the previous node, and turns
    /// it to face the line. For example, with gridLength 8 its centre sits 5 units back.
    /// </summary>
    void SetGridPosition(TrackNode node)
    {
        Vector3 nodePosition = node.transform.position;

        Vector3 dir = node.prev.transform.position - nodePosition;
        dir.Normalize();

        Vector3 gridPos = nodePosition + (0.625f * startGrid.gridLength * dir);
        startGrid.transform.position = gridPos;
        startGrid.transform.LookAt(nodePosition);
    }


    void Update()
    {
        // Heavy mesh extrusion is done on the first frame so that the pause happens before the
        // race begins.
        if (frameCounter == 0)
        {
            // <GOTCHA>: demandimos muita resolução do extrudidor e como isto vira um 
            // mesh muito complexo, o processamento para gerar a figura e setar as
            // propriedades da collider congela o jogo propositalmente por um tempo. 
            // aqui sincronizamos a carga para antes de começar a corrida, na primeira frame.
            Spline spline = leftRoadsideLineObj.GetComponent<Spline>();
            SplineMesh extruder = leftRoadsideLineObj.GetComponent<SplineMesh>();

            Spline rightSpline = rightRoadsideLineObj.GetComponent<Spline>();
            SplineMesh rightExtruder = rightRoadsideLineObj.GetComponent<SplineMesh>();
                        
            Track track = GameObject.FindObjectOfType(typeof(Track)) as Track;

            TrackEditorLogic.GenerateRoadsideLines(track, spline, rightSpline, extruder, rightExtruder);
        }
        else if (frameCounter == 4)
        {   
            // <GOTCHA>: apesar de na frame 0 nos termos gerado o mesh da spline, este ainda não foi para a GPU.
            // sendo assim, o jogo trava de novo por uns frames na frame seguinte enquanto realmente envia o mesh
            // para a memória de vídeo. para resolver isto, abrasileiramos a solução: desligamos o updates do mesh
            // da spline a partir da frame 4.
            Spline spline = leftRoadsideLineObj.GetComponent<Spline>();
            SplineMesh extruder = leftRoadsideLineObj.GetComponent<SplineMesh>();

            Spline rightSpline = rightRoadsideLineObj.GetComponent<Spline>();
            SplineMesh rightExtruder = rightRoadsideLineObj.GetComponent<SplineMesh>();

            spline.updateMode = Spline.UpdateMode.DontUpdate;
            rightSpline.updateMode = Spline.UpdateMode.DontUpdate;

            extruder.uMode = Spline.UpdateMode.DontUpdate;
            rightExtruder.uMode = Spline.UpdateMode.DontUpdate;
        }

        // The counter keeps growing after frame 4, so neither branch runs again.
        frameCounter++;
    }  
}

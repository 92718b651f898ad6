/*
 * A spawn point that drops a mine on its track link once spawnInterval seconds have passed and no
 * unfinished player is within distanceToCarToSpawn. The mine's position is random along the link
 * at this point's own v coordinate. It is snapped to the ground through the manager and parented
 * to this point. Manager and Link must both be set before Update runs, because the check and the
 * placement use them.
 */
using UnityEngine;

public class EvadeObstaclePoint : MonoBehaviour 
{
    public float spawnInterval = 20f;
    public float distanceToCarToSpawn = 100f;
    /// <summary>
    /// Starting at 1000 makes the interval test pass on the first frames, so with the default
    /// interval the first mine can appear as soon as no car is near.
    /// </summary>
    private float spawnTimer = 1000f;
    private EvadeObstaclesManager manager;
    private AITrackLink link;
    private Vector2 linkPos;
    private GameObject mineObj;

    public EvadeObstaclesManager Manager
    {
        get { return manager; }
        internal set { manager = value; }
    }

    public RaceManager RaceManager
    {
        get { return manager.RaceManager; }
    }

    public AITrackLink Link
    {
        get { return link ; }
        set
        {
            link = value;
            // The point's UV on the link is cached here, and only its y is reused when spawning.
            linkPos = link.GetUV(transform.position);
        }
    }

    void Start()
    {
        mineObj = Resources.Load("PowerUps/Mine") as GameObject;
    }

    void Update ()
    {
        spawnTimer += Time.deltaTime;
        if (NeedToSpawnObstacle())
        {
            SpawnObstacle();
        }
    }

    bool NeedToSpawnObstacle()
    {
        bool ret = false;
        if (spawnTimer >= spawnInterval)
        {
            Vector3 pointPos = transform.position;
            float minSqrDist = distanceToCarToSpawn * distanceToCarToSpawn;
            
            ret = true;

            RaceManager raceManager = this.RaceManager;
            // The loop stops at the first player who is too close. Null and finished players are
            // skipped. With distance 100, minSqrDist is 10000, so a car 90 m away (8100) blocks
            // the spawn.
            for (int i = 0; ret && i < raceManager.NumPlayers; ++i)
            {
                LogicPlayer player = raceManager.GetLogicPlayer(i);

                if (player != null && !player.Finished)
                {
                    float sqrDist = (player.transform.position - pointPos).sqrMagnitude;
                    ret = sqrDist > minSqrDist;
                }
            }
        }

        return ret;
    }

    private void SpawnObstacle()
    {
        // Compute random u
        float u = UnityEngine.Random.Range(0.0f, 1.0f);

        // Compute position
        Vector3 pos = link.GetPoint(new Vector2(u, linkPos.y));
        pos = manager.GetGroundPosition(pos);

        // Instantiate mine
        GameObject mineGO = Instantiate(mineObj) as GameObject;
        mineGO.transform.parent = transform;
        mineGO.transform.position = pos;

        // Set mine expiring time
        Mine mine = mineGO.GetComponent<Mine>();

        // spawnTimer still holds the time waited since the last spawn, so a spawn that had to wait
        // until 32 s gets 37 before the timer restarts from zero.
        mine.timeToDisappear = spawnTimer + 5.0f; // We add 5 for the mine animation
        spawnTimer = 0.0f;
    }
}

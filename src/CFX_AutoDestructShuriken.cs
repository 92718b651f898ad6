/*
 * Every half second, checks whether the particle system, children included, has finished, then
 * deactivates or destroys the GameObject.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour {

    public bool OnlyDeactivate;

    void OnEnable()
    {
        // Starts again on each enable, so an effect that was deactivated and reused resumes
        // polling.
        StartCoroutine("CheckIfAlive");
    }

    System.Collections.IEnumerator CheckIfAlive()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (!this.GetComponent<ParticleSystem>().IsAlive(true))
            {
                if (OnlyDeactivate)
                {
                    this.gameObject.SetActive(false);
                }
                else
                    GameObject.Destroy(this.gameObject);
                break;
            }
        }
    }
}

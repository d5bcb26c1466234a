using Assets.Scripts.Trainings.Controllers;
using System;
using UnityEngine;
/// <summary>
/// Objekt vytváraný v run time podle pozice kamery
/// </summary>
[ExecuteInEditMode]
public class RouteObject : MonoBehaviour {

    protected RouteTrainingController trainingController;

    public float visibleFromFrame = -1;
    public float videoFrame = -1; // frame kdy bude objekt vidět


    Renderer[] renderers;
    protected Route route;

    protected float lastAlpha = 0;

    // Use this for initialization
    void Start () {

        trainingController = FindObjectOfType<RouteTrainingController>();
        
        route = GetComponentInParent<Route>();// tento komponent nejde přidat do prefabu, probíhá to v editoru
        renderers = GetComponents<MeshRenderer>();
    }

    protected virtual void Update()
    {
        if (renderers == null)
            renderers = GetComponents<MeshRenderer>();

        if (trainingController == null)
        {
            trainingController = FindObjectOfType<RouteTrainingController>();
        }

        if (route == null)
        {
            route = GetComponentInParent<Route>();//aby se to v prefabech neukládalo, musí to být v objektech mimo project
        }
        if (route == null || trainingController == null || renderers == null)
        {
            // Without a parent Route or the controller there is nothing to position against, so
            // the object is left untouched.
            return; // to se stane po stopnutí  hry
        }

        if (!trainingController.Initialized)// ještě se nespustilo načítání trasy
            return;

        float visibleToFrame;
        // A negative visibleFromFrame means no start frame was set, so the route's own visibility
        // window for the current frame is used.
        if (visibleFromFrame < 0)
        {
            // není vyplněné kdy se objekt objeví => pro naproj existující objekty v aut mdě
            visibleToFrame = trainingController.VideoFrame + (float)trainingController.Route.GetVisibilityForFrame(trainingController.VideoFrame);
            
        }
        else
        {
            // The fade-in lead equals the gap between videoFrame and visibleFromFrame, kept
            // constant as the video advances.
            visibleToFrame = trainingController.VideoFrame + (videoFrame - visibleFromFrame);
            
        }

        // Shown only while the video is still before videoFrame and videoFrame lies within
        // visibleToFrame plus a 10-frame margin.
        bool visible = videoFrame > trainingController.VideoFrame && videoFrame < visibleToFrame+ 10;// pokud je objekt o 10 políček před znikne

        foreach (Renderer m in renderers)
        {
            m.enabled = visible;
        }

        if (visible)
        {
            // v cca 1 sec zmizení objektu
            
            float alpha = 1;
            if (visibleToFrame - videoFrame <= 10 && videoFrame < visibleToFrame)// 10 framů k objevení
            {
               
                // Alpha rises over the last 10 frames of the window: with visibleToFrame 105 and
                // videoFrame 100, alpha is 0.5.
                alpha = Mathf.Lerp(0, 1, ((visibleToFrame - videoFrame) / 10f));
                
            }
            else if (videoFrame > visibleToFrame)
            { 
                alpha = 0;
            }

            // u patternu to někdy problikne, to je ale blikání scény
            if (Math.Abs(alpha - lastAlpha) > Time.deltaTime)
            {
                if (alpha > lastAlpha)
                    alpha = lastAlpha + Time.deltaTime;
                else
                    alpha = lastAlpha - Time.deltaTime;
            }

            lastAlpha = alpha;

            foreach (Renderer m in renderers)
            {
                // The renderer's own material is written, so objects sharing a material fade
                // apart and the material asset stays as it is.
                Color color = m.material.color;
                color.a = alpha;

                m.material.color = color;
            }
        }
        else
        {
            // Restarting from 0 makes a reappearing object fade in again instead of jumping to its
            // old alpha.
            lastAlpha = 0; // nedělá se tady overlapp, ale vyskakování objektů

        }

    }
    
    /// <summary>
    /// Vrátí pozici jak když je auto ve framu frame, využívá se k tomu, aby ukazatele u uživatelovo frame byly v místě, kde by byly v jeo cestě. save si posunul trochu dokredu.
    /// </summary>
    /// <param name="frame"></param>
    public void ResetPosition(float frame)
    {
        this.gameObject.transform.position = route.GetCameraPosition(frame);

    }
}

/*
 * The town camera: orbits the town's centre. CamZoom and CamRotate take a direction (-1 or 1) that
 * keeps zooming (between the limits) or turning every frame while held; 0 stops.
 */
using System;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public static CameraController Instance { get; private set; }

    public float zoomSpeed = 40;
    public float rotateSpeed = 60;
    public float minDistance = 20;
    public float maxDistance = 120;
    public float distance = 60;
    public float angle;

    int zoomDir;
    int rotateDir;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void CamZoom(int dir)
    {
        zoomDir = dir;
    }

    public void CamRotate(int dir)
    {
        rotateDir = dir;
    }

    void Update()
    {
        distance = Mathf.Clamp(distance - zoomDir * zoomSpeed * Time.deltaTime, minDistance, maxDistance);
        angle = (angle + rotateDir * rotateSpeed * Time.deltaTime) % 360;
        double rad = angle * Math.PI / 180;
        transform.position = new Vector3((float)(-Math.Sin(rad) * distance), distance, (float)(-Math.Cos(rad) * distance));
    }
}

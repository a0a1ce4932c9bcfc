/*
 * Offsets a tk2dCamera's position by half the screen's pixel size, so a 1920x1080 screen adds
 * (960, 540).
 */
using UnityEngine;

public static class CameraExtension {
    public static Vector2 GetCenterPoint(this tk2dCamera cam) {
        Vector2 Result = Vector2.zero;
        Result.x = cam.transform.position.x+ (Screen.width / 2f);
        Result.y = cam.transform.position.y + (Screen.height/ 2f);
        return Result;
    }
}

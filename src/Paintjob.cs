/*
 * Recolours and retextures a vehicle's body materials. Both public methods share FindBodyMeshes,
 * which tries the Car's listed body meshes, then renderers under a child named Body, then the
 * active renderers in the object. SwapPaintjobTextureToCar loads the paintjob's textures from
 * Resources and applies them, along with its reflection power, to each material. It then lets any
 * SkinGeometry adapt to the paintjob's name.
 */
using UnityEngine;



public static class Paintjob {



    public static void SetColorToCar(GameObject vehicleObj, Color col, Color secondaryCol) {

        MeshRenderer[] meshesToModify = FindBodyMeshes(vehicleObj);



        foreach (MeshRenderer renderer in meshesToModify) {

            // renderer.materials returns per-renderer material instances, so other objects sharing
            // the same material keep their colours.
            for (int i = 0; i < renderer.materials.Length; i++) {

                Material mat = renderer.materials[i];



                mat.SetColor("_Color", col);

                mat.SetColor("_SecondaryColor", secondaryCol);

            }

        }

    }



    public static void SwapPaintjobTextureToCar(GameObject vehicleObj, PaintjobsTable.PaintjobEntry paintjob) {

        if (paintjob == null || vehicleObj == null) {

            return;

        }



        string texName = paintjob.textureDiffuse;

        string texSpCubemapName = paintjob.textureReflection;



        

        Object tex = Resources.Load(texName);

        Texture2D paintjobTexture = tex as Texture2D;

        // Without a diffuse texture nothing is changed; a missing reflection texture only skips
        // _SpecTex.
        if (paintjobTexture == null) {

            return;

        }



        Object cubeTex = Resources.Load(texSpCubemapName);

        Texture2D reflectionTexture = cubeTex as Texture2D;



        MeshRenderer[] meshesToModify = FindBodyMeshes(vehicleObj);



        foreach (MeshRenderer renderer in meshesToModify) {

            for (int i = 0; i < renderer.materials.Length; i++) {

                Material mat = renderer.materials[i];



                // The exact shader name gets _MainTex set directly, other shader names containing
                // Vehicle get mainTexture, and the rest keep their texture but still get the
                // reflection settings.
                if (mat.shader.name == "ToyCars/Vehicle Bumped Specular") {

                    mat.SetTexture("_MainTex", paintjobTexture);

                } else if (mat.shader.name.Contains("Vehicle")) {

                    mat.mainTexture = paintjobTexture;

                }

                

                if (reflectionTexture != null) {

                    mat.SetTexture("_SpecTex", reflectionTexture);

                }



                mat.SetFloat("_ReflectionPower", paintjob.reflection);

            }

        }



        
        SkinGeometry sgeo = vehicleObj.GetComponent<SkinGeometry>();
        if (sgeo != null) {
            sgeo.UpdateGeometryForSkin(paintjob.name);
        }


    }



    private static MeshRenderer[] FindBodyMeshes(GameObject vehicleObj) {

        MeshRenderer[] meshesToModify = null;



        Car car = vehicleObj.GetComponentInChildren<Car>();

        if (car != null) {

            meshesToModify = car.bodyMeshes;

        }



        if (meshesToModify == null || meshesToModify.Length == 0) {



            Transform body = vehicleObj.transform.FindChild("Body");

            if (body != null) {

                // Passing true includes inactive renderers under Body.
                meshesToModify = body.GetComponentsInChildren<MeshRenderer>(true);

            }



        }



        if (meshesToModify == null || meshesToModify.Length == 0) {



            // This last fallback includes only active renderers.
            meshesToModify = vehicleObj.GetComponentsInChildren<MeshRenderer>();

        }



        return meshesToModify;

    }

    public static void AdjustCarShadersForInGame(GameObject vehicleObj) {

    }

}

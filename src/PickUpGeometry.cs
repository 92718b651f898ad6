/*
 * Builds the visible parts of a pick-up: a cube textured with the current power-up's atlas sprite,
 * a colored halo cylinder, and rings that expand and fade. Start first precomputes local-space
 * vertices, normals, UVs and indices, then creates child objects whose meshes use that data.
 * Update ages the ring timers and spawns new rings while the item is available. The
 * Generate*Geometry methods also append the same shapes, transformed to world space, to shared
 * ListArray buffers. UpdateGeometryForNewPowerUp recolors and re-textures the child meshes after
 * the power-up type changes.
 */
using UnityEngine;

using System.Collections.Generic;

[RequireComponent(typeof(PickUpItem))]
public class PickUpGeometry : MonoBehaviour {
	public UIAtlas atlas;
	/// <summary>
	/// Half the cube's edge length: the unit corners at ±1 are multiplied by it, so the default 1.5
	/// gives a cube 3 units wide.
	/// </summary>
	public float cubeSize = 1.5f; 

	PickUpItem pickUpItem; 
	Vector3[] cubePoints;
	Vector3[] cubeNormals;
	int[] cubeTris;

	//Cylinder
	Vector3[] cylinderPoints;
	Vector3[] cylinderNormals;
	Vector2[] cylinderUVs;
	int[] cylinderTris;
	public int cylinderNumSteps = 12;
	public float haloHeight = 6f;
	public float haloRadius = 3f;
	/// <summary>
	/// With the defaults the halo spans from y = -2 to y = 4 (haloMinY plus haloHeight), at radius
	/// 3.
	/// </summary>
	public float haloMinY = -2f;

	//Rings
	float ringGenerationTimer;
	Vector3[] ringPoints;
	Vector3[] ringNormals;
	Vector2[] ringUVs;
	int[] ringTris;
	/// <summary>
	/// Age in seconds of each live ring. Ring i in this list drives ringObjs[i].
	/// </summary>
	List<float> ringTimes = new List<float>();
	public int ringSteps = 24;
	public float ringY = -1.9f;
	public float ringMinRadius = 1f;
	public float ringMaxRadius = 4f;
	/// <summary>
	/// Fraction of ringMaxRadius. The ring band runs from radius 4 × 0.95 = 3.8 to 4 × 1.05 = 4.2.
	/// </summary>
	public float ringWidth = 0.05f;
	public float ringLifeTime = 2f;
	public float ringFadeInTime = 0.25f;
	public float ringFadeOutTime = 0.5f;
	public float ringGenerationPeriod = 0.75f;

	//Game objects
	GameObject cubeObj;
	GameObject cylinderObj;
	GameObject[] ringObjs;

	//Accessors
	PowerUpType PowerUpType { get { return pickUpItem.PowerUp; } }
	/// <summary>
	/// Looks up the color by the power-up enum's integer value, so powerUpColors must have an entry
	/// for every value in use.
	/// </summary>
	Color HaloColor{ get { return pickUpItem.manager.powerUpColors[ (int)pickUpItem.PowerUp]; } }
	
	/*
	*	Unity functions
	*/
	void Start () {
		pickUpItem = GetComponent<PickUpItem>();
		PrecalculateCubeGeometry();
		PrecalculateCylinderGeometry();
		PrecalculateCircleGeometry();
		GenerateGeomChildrenObjects();
	}

	void Update(){
		float deltaTime = Time.deltaTime;

		//Update ring times
		if(pickUpItem.Available){
			// Iterates backwards so that RemoveAt does not shift entries that are still to be
			// visited.
			for(int i=ringTimes.Count-1; i>= 0; --i){
				ringTimes[i] += deltaTime;
				if(ringTimes[i] >= ringLifeTime){
					ringTimes.RemoveAt(i);
				}
			}

			ringGenerationTimer -= deltaTime;
			if(ringGenerationTimer <= 0f){
				ringTimes.Add(0f);
				ringGenerationTimer = ringGenerationPeriod;
			}

			// Only the first ringTimes.Count objects are shown. Each one is scaled from
			// ringMinRadius/ringMaxRadius up to 1 over its life, because its mesh is built at
			// ringMaxRadius.
			for (int i=0; i < ringObjs.Length; ++i){
				if(i<ringTimes.Count){
					ringObjs[i].SetActive(true);

					//Calculate scale
					float curveX = ringTimes[i] / ringLifeTime;
					float radiusScale = ringMinRadius / ringMaxRadius;
					// Defaults: the start scale is 1/4 = 0.25, and a ring aged 1 s of its 2 s life
					// gets Lerp(0.25, 1, 0.5) = 0.625, which is radius 2.5.
					float curveY = Mathf.Lerp(radiusScale, 1f, curveX);
					ringObjs[i].transform.localScale = new Vector3(curveY, curveY, curveY);
				} else{
					ringObjs[i].SetActive(false);
				}
			}
		} else {
			// Only the timers are cleared here; the ring objects keep their current active state.
			ringTimes.Clear();
		}

	}

	/*
	*	Custom funcs
	*/
	public void GenerateOpaqueGeometry(ListArray<Vector3> verts, ListArray<Vector2> uvs, ListArray<Color> colors,
		                                ListArray<Vector3> normals, ListArray<int> triangles){

		// The cube is still emitted while the item is being picked up, whereas the transparent
		// halo and rings stop as soon as it is unavailable.
		if(pickUpItem.Available == false && pickUpItem.IsBeingPickedUp == false){
			return;
		}

		string spriteName = GetSpriteNameInAtlas(this.PowerUpType);
		UIAtlas.Sprite spriteInfo = atlas.GetSprite(spriteName);

		GenerateCubeGeometry(verts, uvs, colors, normals, triangles, spriteInfo);
	}

	public void GenerateTransparentGeometry(ListArray<Vector3> verts, ListArray<Vector2> uvs, ListArray<Color> colors,
	                                     ListArray<Vector3> normals, ListArray<int> triangles){

		if(pickUpItem.Available == false){
			return;
		}

		GenerateCylinderGeometry(verts, uvs, colors, normals, triangles);
		GenerateRingsGeometry(verts, uvs, colors, normals, triangles);
	}

	void GenerateCubeGeometry(ListArray<Vector3> verts, ListArray<Vector2> uvs, ListArray<Color> colors,
		                      ListArray<Vector3> normals, ListArray<int> triangles, UIAtlas.Sprite spriteInfo){
		// The new vertices are appended after those already in the buffer, so every index below is
		// offset by this count.
		int startIndex = verts.Count;

		//Vertices
		Matrix4x4 mat = transform.localToWorldMatrix;

		for (int i=0; i < cubePoints.Length; ++i){
			Vector3 vertex = mat.MultiplyPoint(cubePoints[i]);
			Vector3 normal = mat.MultiplyVector(cubeNormals[i]);

			verts.Add (vertex);
			normals.Add (normal);
			// The cube is always white, so the sprite's own colors show unchanged.
			colors.Add(new Color(1f, 1f, 1f));
		}

		//UVS
		float texWidth = atlas.texture.width;
		float texHeight = atlas.texture.height;
		// Insets the sprite rectangle by 0.95 texels on each side and flips v, because the atlas
		// rect counts y from the top. For example, xMin 100 on a 1024-wide texture gives u =
		// 100.95/1024 ≈ 0.0986.
		Vector2 cellTopLeft = new Vector2((spriteInfo.inner.xMin + 0.95f)/texWidth, 1f-(spriteInfo.inner.yMin+0.95f)/texHeight);
		Vector2 cellBottomRight = new Vector2((spriteInfo.inner.xMax - 0.95f)/texWidth, 1f-(spriteInfo.inner.yMax - 0.95f)/texHeight);
		
		// Each face receives the whole sprite, in the same top-left, top-right, bottom-left,
		// bottom-right order as its four precomputed corners.
		for(int i=0; i < 6; ++i){
			uvs.Add(new Vector2(cellTopLeft.x, cellTopLeft.y));
			uvs.Add(new Vector2(cellBottomRight.x, cellTopLeft.y));
			uvs.Add(new Vector2(cellTopLeft.x, cellBottomRight.y));
			uvs.Add(new Vector2(cellBottomRight.x, cellBottomRight.y));
		}

		//Triangles
		for(int i=0; i < cubeTris.Length; ++i){
			triangles.Add(startIndex + cubeTris[i]);
		}
	}

	void GenerateCylinderGeometry(ListArray<Vector3> verts, ListArray<Vector2> uvs, ListArray<Color> colors,
	                      ListArray<Vector3> normals, ListArray<int> triangles){
		int startIndex = verts.Count;
		Color col = HaloColor;

		//Vertices
		Matrix4x4 mat = transform.localToWorldMatrix;
		
		for (int i=0; i < cylinderPoints.Length; ++i){
			Vector3 vertex = mat.MultiplyPoint(cylinderPoints[i]);
			Vector3 normal = mat.MultiplyVector(cylinderNormals[i]);
			Vector2 uv = cylinderUVs[i];

			verts.Add(vertex);
			normals.Add(normal);
			uvs.Add(uv);
			colors.Add(col);
		}

		//Triangles
		for(int i=0; i < cylinderTris.Length; ++i){
			triangles.Add(startIndex + cylinderTris[i]);
		}
	}

	void GenerateRingsGeometry(ListArray<Vector3> verts, ListArray<Vector2> uvs, ListArray<Color> colors,
	                              ListArray<Vector3> normals, ListArray<int> triangles){
		Color col = HaloColor;

		// Each live ring is emitted as its own band, with its current radius and alpha baked into
		// the vertices.
		for(int ringTimeIdx=0; ringTimeIdx < ringTimes.Count; ++ringTimeIdx){
			float ringTime = ringTimes[ringTimeIdx];

			//Calculate alpha
			float currHalo;

			// Alpha rises over ringFadeInTime, holds at 1, then falls over the final
			// ringFadeOutTime. Defaults: at 0.1 s alpha is 0.4; at 1.75 s it is (2 - 1.75)/0.5 =
			// 0.5.
			if(ringTime < ringFadeInTime){
				currHalo = ringTime / ringFadeInTime;
			} else if (ringTime > ringLifeTime - ringFadeOutTime){
				currHalo = (ringLifeTime - ringTime) / ringFadeOutTime;
			} else {
				currHalo = 1f;
			}

			//Calculate radius depending on time
			float param = ringTime / ringLifeTime;
			float currRingRadius = Mathf.Lerp(ringMinRadius, ringMaxRadius, param);
			float radiusScale = currRingRadius / ringMaxRadius;

			//Generate vertices
			int startIndex = verts.Count;
			Matrix4x4 mat = transform.localToWorldMatrix;
			
			for (int i=0; i < ringPoints.Length; ++i){
				// The precomputed ring lies at y = 0 and at ringMaxRadius, so here it is shrunk in
				// x and z and lifted by ringY. The child ring objects get the same lift from their
				// localPosition instead.
				Vector3 point = new Vector3(ringPoints[i].x * radiusScale, ringPoints[i].y + ringY,
				                            ringPoints[i].z * radiusScale);

				Vector3 vertex = mat.MultiplyPoint(point);
				Vector3 normal = mat.MultiplyVector(ringNormals[i]);
				Vector2 uv = ringUVs[i];
				
				verts.Add(vertex);
				normals.Add(normal);
				uvs.Add(uv);
				colors.Add(new Color(col.r, col.g, col.b, currHalo));
			}
			
			//Generate triangles
			for(int i=0; i < ringTris.Length; ++i){
				triangles.Add(startIndex + ringTris[i]);
			}
		}
	}

	//Precalculation
	void PrecalculateCubeGeometry(){
		// Four vertices per face, not eight shared corners, so each face keeps its own flat normal
		// and its own UVs.
		cubePoints = new Vector3[4*6];
		cubeNormals = new Vector3[4*6];
		cubeTris = new int[6 * 2 * 3];

		//Create points
		//Top
		for(int i=0; i < 4; ++i)
			cubeNormals[i] = new Vector3(0f, 1f, 0f);

		cubePoints[0] = new Vector3(-1f, 1f, -1f);
		cubePoints[1] = new Vector3(1f, 1f, -1f);
		cubePoints[2] = new Vector3(-1f, 1f, 1f);
		cubePoints[3] = new Vector3(1f, 1f, 1f);

		//Bottom
		for(int i=0; i < 4; ++i)
			cubeNormals[4+i] = new Vector3(0f, -1f, 0f);

		cubePoints[4] = new Vector3(1f, -1f, -1f);
		cubePoints[5] = new Vector3(-1f, -1f, -1f);
		cubePoints[6] = new Vector3(1f, -1f, 1f);
		cubePoints[7] = new Vector3(-1f, -1f, 1f);

		//Left
		for(int i=0; i < 4; ++i)
			cubeNormals[8+i] = new Vector3(-1f, 0f, 0f);

		cubePoints[8] = new Vector3(-1f, -1f, 1f);
		cubePoints[9] = new Vector3(-1f, -1f, -1f);
		cubePoints[10] = new Vector3(-1f, 1f, 1f);
		cubePoints[11] = new Vector3(-1f, 1f, -1f);

		//Right
		for(int i=0; i < 4; ++i)
			cubeNormals[12+i] = new Vector3(1f, 0f, 0f);
		
		cubePoints[12] = new Vector3(1f, -1f, -1f);
		cubePoints[13] = new Vector3(1f, -1f, 1f);
		cubePoints[14] = new Vector3(1f, 1f, -1f);
		cubePoints[15] = new Vector3(1f, 1f, 1f);

		//Back
		for(int i=0; i < 4; ++i)
			cubeNormals[16+i] = new Vector3(0f, 0f, -1f);
		
		cubePoints[16] = new Vector3(-1f, -1f, -1f);
		cubePoints[17] = new Vector3(1f, -1f, -1f);
		cubePoints[18] = new Vector3(-1f, 1f, -1f);
		cubePoints[19] = new Vector3(1f, 1f, -1f);

		//Front
		for(int i=0; i < 4; ++i)
			cubeNormals[20+i] = new Vector3(0f, 0f, 1f);
		
		cubePoints[20] = new Vector3(1f, -1f, 1f);
		cubePoints[21] = new Vector3(-1f, -1f, 1f);
		cubePoints[22] = new Vector3(1f, 1f, 1f);
		cubePoints[23] = new Vector3(-1f, 1f, 1f);

		// Scaling happens after all corners are set, so the corners above stay at ±1.
		for(int c=0; c < cubePoints.Length; ++c){
			cubePoints[c] = cubeSize * cubePoints[c];
		}

		//Create triangles
		for(int c=0; c < 6; ++c){
			int triIdx = c*6;
			int vertIdx = c*4;

			cubeTris[triIdx] = (vertIdx);
			cubeTris[triIdx+1] = (vertIdx+2);
			cubeTris[triIdx+2] = (vertIdx+1);
			cubeTris[triIdx+3] = (vertIdx+1);
			cubeTris[triIdx+4] = (vertIdx+2);
			cubeTris[triIdx+5] = (vertIdx+3);
		}
	}

	void PrecalculateCylinderGeometry(){
		int nSteps = cylinderNumSteps;

		// Each step around the circle adds one bottom vertex (even index) and one top vertex (odd
		// index).
		cylinderPoints = new Vector3[2*nSteps];
		cylinderNormals = new Vector3[2*nSteps];
		cylinderUVs = new Vector2[2*nSteps];
		cylinderTris = new int[6*nSteps];

		//Secure small texture offset
		UIAtlas.Sprite gradientSprite = atlas.GetSprite("gradient");
		float texWidth = atlas.texture.width;
		float texHeight = atlas.texture.height;
		// Insets the gradient sprite by 10% of its size on each side before converting to
		// normalized, v-flipped UVs.
		float offsetX = 0.1f * gradientSprite.inner.width;
		float offsetY = 0.1f*gradientSprite.inner.height;
		Vector2 cellTopLeft = new Vector2((gradientSprite.inner.xMin + offsetX)/texWidth, 1f-(gradientSprite.inner.yMin+offsetY)/texHeight);
		Vector2 cellBottomRight = new Vector2((gradientSprite.inner.xMax - offsetX)/texWidth, 1f-(gradientSprite.inner.yMax - offsetY)/texHeight);

		//Vertices
		for (int s=0; s < nSteps; ++s) {
			float alpha = ((float) s)/ ((float) nSteps);
			float angle = alpha * 2f * Mathf.PI;

			float x = Mathf.Cos(angle);
			float z = Mathf.Sin(angle);
			Vector3 normal = new Vector3(x, 0f, z);
			cylinderNormals[2*s] = normal;
			cylinderNormals[2*s+1] = normal;

			// The radial unit vector serves both as the outward normal and as the direction for
			// placing the vertex at haloRadius.
			cylinderPoints[2*s] = new Vector3(0f, haloMinY, 0f) + normal * haloRadius;
			cylinderPoints[2*s+1] = new Vector3(0f, haloMinY + haloHeight, 0f) + normal * haloRadius;

			float uvX = Mathf.Lerp(cellTopLeft.x, cellBottomRight.x, alpha);
			// u runs across the sprite with the angle fraction; bottom vertices take the sprite's
			// bottom edge and top vertices its top edge.
			cylinderUVs[2*s] = new Vector2(uvX, cellBottomRight.y);
			cylinderUVs[2*s+1] = new Vector2(uvX, cellTopLeft.y);

			//Triangles
			int prevStepIdx = s != 0 ? (s-1) : (nSteps - 1);
			cylinderTris[6*s] = 2*prevStepIdx;
			cylinderTris[6*s+1] = 2*prevStepIdx+1;
			cylinderTris[6*s+2] = 2*s;
			cylinderTris[6*s+3] = 2*s;
			cylinderTris[6*s+4] = 2*prevStepIdx+1;
			cylinderTris[6*s+5] = 2*s+1;
		}
	}

	void PrecalculateCircleGeometry(){
		int nSteps = ringSteps;
		
		ringPoints = new Vector3[2*nSteps];
		ringNormals = new Vector3[2*nSteps];
		ringUVs = new Vector2[2*nSteps];
		ringTris = new int[6*nSteps];
		
		//Secure small texture offset
		UIAtlas.Sprite circleSprite = atlas.GetSprite("blank");
		float texWidth = atlas.texture.width;
		float texHeight = atlas.texture.height;
		// Insets the "blank" sprite by 20% on each side.
		float offsetX = 0.2f * circleSprite.inner.width;
		float offsetY = 0.2f*circleSprite.inner.height;
		Vector2 cellTopLeft = new Vector2((circleSprite.inner.xMin + offsetX)/texWidth, 1f-(circleSprite.inner.yMin+offsetY)/texHeight);
		Vector2 cellBottomRight = new Vector2((circleSprite.inner.xMax - offsetX)/texWidth, 1f-(circleSprite.inner.yMax - offsetY)/texHeight);
		
		float innerRadius = this.ringMaxRadius * (1f - this.ringWidth);
		float outerRadius = this.ringMaxRadius *(1f + this.ringWidth);

		//Vertices
		for (int s=0; s < nSteps; ++s) {
			float alpha = ((float) s)/ ((float) nSteps);
			float angle = alpha * 2f * Mathf.PI;
			
			float x = Mathf.Cos(angle);
			float z = Mathf.Sin(angle);
			Vector3 normal = new Vector3(x, 0f, z);
			Vector3 planeNormal = new Vector3(0f, 1f, 0f);
			// The ring is a flat band in the XZ plane, so every vertex faces straight up, unlike
			// the halo's radial normals.
			ringNormals[2*s] = planeNormal;
			ringNormals[2*s+1] = planeNormal;
			
			// Even indices are on the inner edge and odd indices on the outer edge, mirroring the
			// halo's bottom/top layout.
			ringPoints[2*s] = new Vector3(0f, 0f, 0f) + normal * innerRadius;
			ringPoints[2*s+1] = new Vector3(0f, 0f, 0f) + normal * outerRadius;
			
			float uvX = Mathf.Lerp(cellTopLeft.x, cellBottomRight.x, alpha);
			ringUVs[2*s] = new Vector2(uvX, cellBottomRight.y);
			ringUVs[2*s+1] = new Vector2(uvX, cellTopLeft.y);
			
			//Triangles
			int prevStepIdx = s != 0 ? (s-1) : (nSteps - 1);
			ringTris[6*s] = 2*prevStepIdx;
			ringTris[6*s+1] = 2*prevStepIdx+1;
			ringTris[6*s+2] = 2*s;
			ringTris[6*s+3] = 2*s;
			ringTris[6*s+4] = 2*prevStepIdx+1;
			ringTris[6*s+5] = 2*s+1;
		}
	}

	/* 
	*	Game objects management
	*/
	public void UpdateGeometryForNewPowerUp(){
		// cubeObj is created in Start, so this does nothing if it is called before Start.
		if(cubeObj != null){
			UpdateCubeUVs();
			UpdateCylinderColor();
			for(int idx=0; idx < ringObjs.Length; ++idx){
				UpdateRingColor(ringObjs[idx]);
			}
		}
	}

	/// <summary>
	/// Needs Start to have run: the child objects it toggles are created there.
	/// </summary>
	public void HideGeometry(bool hideOpaqueGeom, bool hideTransparentGeom){
		cubeObj.SetActive(!hideOpaqueGeom);
		cylinderObj.SetActive(!hideTransparentGeom);
		for(int idx=0; idx < ringObjs.Length; ++idx){
			ringObjs[idx].SetActive(!hideTransparentGeom);
		}
	}

	void GenerateGeomChildrenObjects(){
		cubeObj = new GameObject(this.name + ".cube");
		cubeObj.transform.parent = this.transform;
		cubeObj.transform.localPosition = new Vector3(0f, 0f, 0f);
		cubeObj.transform.localRotation = Quaternion.identity;
		cubeObj.transform.localScale = new Vector3(1f, 1f, 1f);

		MeshFilter meshFilter = cubeObj.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = cubeObj.AddComponent<MeshRenderer>();
		meshRenderer.material = pickUpItem.manager.opaqueGeometryMat;

		GenerateInitialCubeGeometry(meshFilter);

		cylinderObj = new GameObject(this.name + ".cylinder");
		cylinderObj.transform.parent = this.transform;
		cylinderObj.transform.localPosition = new Vector3(0f, 0f, 0f);
		cylinderObj.transform.localRotation = Quaternion.identity;
		cylinderObj.transform.localScale = new Vector3(1f, 1f, 1f);
		
		meshFilter = cylinderObj.AddComponent<MeshFilter>();
		meshRenderer = cylinderObj.AddComponent<MeshRenderer>();
		meshRenderer.material = pickUpItem.manager.transparentGeometryMat;
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;

		GenerateInitialCylinderGeometry(meshFilter);

		// The most rings that can be alive at once. With the defaults ceil(2 / 0.75) = ceil(2.67)
		// = 3.
		int nRings = Mathf.CeilToInt(ringLifeTime / ringGenerationPeriod);
		this.ringObjs = new GameObject[nRings];
		
		for(int r=0; r < nRings; ++r){
			ringObjs[r] = new GameObject(this.name + ".ring[" + r + "]");
			ringObjs[r].transform.parent = this.transform;
			ringObjs[r].transform.localPosition = new Vector3(0f, ringY, 0f);
			ringObjs[r].transform.localRotation = Quaternion.identity;
			ringObjs[r].transform.localScale = new Vector3(1f, 1f, 1f);
			
			meshFilter = ringObjs[r].AddComponent<MeshFilter>();
			meshRenderer = ringObjs[r].AddComponent<MeshRenderer>();
			meshRenderer.material = pickUpItem.manager.transparentGeometryMat;
			meshRenderer.castShadows = false;
			meshRenderer.receiveShadows = false;
			
			GenerateInitialRingGeometry(meshFilter);
		}
	}

	/// <summary>
	/// Vertices are assigned before triangles, because Unity checks triangle indices against the
	/// current vertex count.
	/// </summary>
	void GenerateInitialCubeGeometry(MeshFilter meshFilter){
		Mesh mesh = meshFilter.mesh;
		mesh.vertices = cubePoints;
		mesh.normals = cubeNormals;
		mesh.triangles = cubeTris;

		// Reads cubeObj's MeshFilter, so cubeObj must already be assigned, as
		// GenerateGeomChildrenObjects does before calling this.
		UpdateCubeUVs();
	}

	/// <summary>
	/// Uses the same 0.95-texel inset and v flip as GenerateCubeGeometry, so the child mesh and the
	/// batched cube show the same part of the sprite.
	/// </summary>
	void UpdateCubeUVs(){
		Vector2[] uvs = new Vector2[4*6];

		//UVS
		string spriteName = GetSpriteNameInAtlas(this.PowerUpType);
		UIAtlas.Sprite spriteInfo = atlas.GetSprite(spriteName);
		
		float texWidth = atlas.texture.width;
		float texHeight = atlas.texture.height;
		Vector2 cellTopLeft = new Vector2((spriteInfo.inner.xMin + 0.95f)/texWidth, 1f-(spriteInfo.inner.yMin+0.95f)/texHeight);
		Vector2 cellBottomRight = new Vector2((spriteInfo.inner.xMax - 0.95f)/texWidth, 1f-(spriteInfo.inner.yMax - 0.95f)/texHeight);
		
		for(int i=0; i < 6; ++i){
			uvs[4*i] = new Vector2(cellTopLeft.x, cellTopLeft.y);
			uvs[4*i+1] = new Vector2(cellBottomRight.x, cellTopLeft.y);
			uvs[4*i+2] = new Vector2(cellTopLeft.x, cellBottomRight.y);
			uvs[4*i+3] = new Vector2(cellBottomRight.x, cellBottomRight.y);
		}

		//Apply to mesh
		MeshFilter meshFilter = cubeObj.GetComponent<MeshFilter>();
		// MeshFilter.mesh gives this filter its own mesh instance, so the change affects only this
		// pick-up's cube.
		Mesh mesh = meshFilter.mesh;
		mesh.uv = uvs;
	}

	void GenerateInitialCylinderGeometry(MeshFilter meshFilter){
		Mesh mesh = meshFilter.mesh;
		mesh.vertices = cylinderPoints;
		mesh.normals = cylinderNormals;
		mesh.uv = cylinderUVs;
		mesh.triangles = cylinderTris;

		UpdateCylinderColor();
	}

	void UpdateCylinderColor(){
		//Color
		Color col = HaloColor;
		// All vertices get the same opaque halo color; the per-ring fading happens only in the
		// batched geometry path.
		Color[] colors = new Color[cylinderPoints.Length];
		
		for(int c=0; c < colors.Length; ++c){
			colors[c] = col;
		}
		
		MeshFilter meshFilter = cylinderObj.GetComponent<MeshFilter>();
		Mesh mesh = meshFilter.mesh;
		mesh.colors = colors;
	}

	void GenerateInitialRingGeometry(MeshFilter meshFilter){
		Mesh mesh = meshFilter.mesh;
		mesh.vertices = ringPoints;
		mesh.normals = ringNormals;
		mesh.uv = ringUVs;
		mesh.triangles = ringTris;

		// The ring's own GameObject is passed on so that UpdateRingColor can find its MeshFilter.
		UpdateRingColor(meshFilter.gameObject);
	}

	void UpdateRingColor(GameObject ringObj){
		//Color
		Color col = HaloColor;
		Color[] colors = new Color[ringPoints.Length];
		
		for(int c=0; c < colors.Length; ++c){
			colors[c] = col;
		}
		
		MeshFilter meshFilter = ringObj.GetComponent<MeshFilter>();
		Mesh mesh = meshFilter.mesh;
		mesh.colors = colors;
	}

	/// <summary>
	/// Maps each handled power-up type to its atlas sprite name. Types with no case, such as
	/// Invalid, return string.Empty.
	/// </summary>
	public static string GetSpriteNameInAtlas(PowerUpType type){
		string spriteName = string.Empty;

		switch(type){
		case PowerUpType.BoostFill:
			spriteName = "TC_Powerup_Boost";
			break;
		case PowerUpType.GlueSpill:
			spriteName = "TC_Powerup_Chicle";
			break;
		case PowerUpType.Mine:
			spriteName = "TC_Powerup_Mina";
			break;
		case PowerUpType.Missile:
			spriteName = "TC_Powerup_Cohete";
			break;
		case PowerUpType.OilSpill:
			spriteName = "TC_Powerup_Oil";
			break;
		case PowerUpType.Trap:
			spriteName = "TC_Powerup_Trampa";
			break;
		case PowerUpType.Ball8:
			spriteName = "TC_Powerup_Ball8";
			break;
		}

		return spriteName;
	}
}

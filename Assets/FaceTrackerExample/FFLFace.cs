/*
 * Builds and displays the local face mesh from tracked landmark points, and exposes its extent for
 * sending and hit tests. Start allocates the outgoing short arrays, and GetMesh gives the filter a
 * private mesh whose vertices are later overwritten. AfterUpdate reads stabilized points and
 * derives points 49 to 55 from offsets of other points. It then recentres all of them with the
 * offset from SetPosFace and stores them as mesh vertices and as hundredths in shorts. Finally it
 * calls FindMaxMinCoordFace to refresh _minMaxXY, quadFace and the marker cubes. Update hides the
 * mesh after half a second without a face and starts a one-second auto-hit coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FaceTrackerExample
{
	public class FFLFace : MonoBehaviour
	{
		public static FFLFace inst;

		public GameObject textNotFind;

		private MeshFilter mf;

		private Mesh mesh;

		private Vector2[] uv;

		private Vector3[] normals;

		private Vector3[] vertices;

		private int[] triangles;

		public FindFaceLocal findFaceLocal;

		public short[] faceXToSend;

		public short[] faceYToSend;

		public MinMaxXY _minMaxXY;

		public float timeReset = 0.2f;

		public bool isUsecorrectFactor;

		public Vector3 posCorrectVector3;

		public bool isCanShow;

		/// <summary>
		/// Seconds the face has been missing; it is zero while isCanShow is true, and above 0.5
		/// Update hides the mesh.
		/// </summary>
		public float timeNotShow;

		public MeshRenderer meshRenderer;

		public int Itemp;

		public TempTextPrefab tempTextPrefab;

		public Coroutine coroWaitAutoHit;

		private float timeMovePoint = 0.01f;

		private float factorMovePoint = 0.3f;

		/// <summary>
		/// Parallel lists: indexLeft[j] is a vertex index and factorLeft[j] the x shift AfterUpdate
		/// adds to it when isUsecorrectFactor is set. The right lists work the same way with
		/// opposite signs.
		/// </summary>
		private List<int> indexLeft = new List<int> { 35, 33, 31, 30, 79, 80, 81 };

		private List<float> factorLeft = new List<float> { -0.02f, -0.09f, -0.09f, -0.12f, -0.09f, -0.1f, -0.09f };

		private List<int> indexRight = new List<int> { 12, 13, 15, 17, 62, 63, 64 };

		private List<float> factorRight = new List<float> { 0.02f, 0.09f, 0.09f, 0.12f, 0.09f, 0.1f, 0.09f };

		public List<GameObject> listTempCube;

		public PointStabilization pointStabilization = new PointStabilization();

		/// <summary>
		/// Holds 96 points, like faceXToSend and faceYToSend, so PointStabilization.correct must
		/// not list more than 96 entries.
		/// </summary>
		private OpenCVForUnity.Point[] pointsToSend = new OpenCVForUnity.Point[96];

		/// <summary>
		/// Filled by FindMaxMinCoordFace as top, right, bottom and left extremes in scaled
		/// coordinates; CheckCollision reads it.
		/// </summary>
		public Vector2[] quadFace = new Vector2[4];

		public void Awake()
		{
			inst = this;
		}

		/// <summary>
		/// Centres the mesh on an x by y frame. With x = 320 and y = 240 the points are shifted by
		/// (160, 120), and videoScale is divided by the frame size.
		/// </summary>
		public void SetPosFace(int x, int y, Vector3 videoScale)
		{
			base.transform.localPosition = new Vector3(0f, 0f, -50f);
			posCorrectVector3 = new Vector3(x * 0.5f, y * 0.5f, 0f);
			// Dividing by the frame size makes one pixel of recentred coordinates span videoScale
			// divided by frame size; videoScale.x of 640 with x of 320 gives a scale of 2.
			base.transform.localScale = new Vector3(videoScale.x / x, videoScale.y / y, 1f);
		}

		public void SetFace(bool canShow)
		{
			isCanShow = canShow;
		}

		public bool GetIsCanShow()
		{
			return isCanShow;
		}

		public void Start()
		{
			faceXToSend = new short[96];
			faceYToSend = new short[96];
			if (findFaceLocal == null)
			{
				findFaceLocal = UnityEngine.Object.FindObjectOfType<FindFaceLocal>();
			}
			GetMesh();
		}

		/// <summary>
		/// Copies the filter's mesh element by element into a new Mesh and assigns it back, so
		/// AfterUpdate can overwrite the vertices of its own copy.
		/// </summary>
		public void GetMesh()
		{
			mf = base.gameObject.GetComponent<MeshFilter>();
			mesh = new Mesh();
			// This count limits how many points AfterUpdate may write; it must be at least
			// PointStabilization.correct.Count.
			int vertexCount = mf.mesh.vertices.Length;
			vertices = new Vector3[vertexCount];
			for (int i = 0; i < vertexCount; i++)
			{
				vertices[i] = new Vector3(mf.mesh.vertices[i].x, mf.mesh.vertices[i].y, mf.mesh.vertices[i].z);
			}
			int triangleCount = mf.mesh.triangles.Length;
			triangles = new int[triangleCount];
			for (int j = 0; j < triangleCount; j++)
			{
				triangles[j] = mf.mesh.triangles[j];
			}
			int normalCount = mf.mesh.normals.Length;
			normals = new Vector3[normalCount];
			for (int k = 0; k < normalCount; k++)
			{
				normals[k] = new Vector3(mf.mesh.normals[k].x, mf.mesh.normals[k].y, mf.mesh.normals[k].z);
			}
			int uvCount = mf.mesh.uv.Length;
			uv = new Vector2[uvCount];
			for (int l = 0; l < uvCount; l++)
			{
				uv[l] = new Vector3(mf.mesh.uv[l].x, mf.mesh.uv[l].y);
			}
			mesh.vertices = vertices;
			mesh.triangles = triangles;
			mesh.normals = normals;
			mesh.uv = uv;
			mf.mesh = mesh;
		}


		public void Update()
		{
			// The timer grows only while no face is shown and returns to zero on any frame with a
			// face, so one tracked frame clears the timeout.
			if (!isCanShow)
			{
				timeNotShow += Time.deltaTime;
			}
			else
			{
				timeNotShow = 0f;
				if (timeNotShow > 5f)
				{
					timeNotShow = 1f;
				}
			}
			if (timeNotShow > 0.5f)
			{
				meshRenderer.enabled = false;
				if (!textNotFind.activeSelf)
				{
					textNotFind.SetActive(true);
				}
				// StartAutoHit ignores a start while one is pending, so calling it every frame
				// launches only one coroutine at a time.
				StartAutoHit(start: true);
			}
			else
			{
				meshRenderer.enabled = true;
				if (textNotFind.activeSelf)
				{
					textNotFind.SetActive(false);
				}
				// Seeing the face again cancels a pending auto-hit before its one-second wait
				// ends.
				StartAutoHit(start: false);
			}
		}

		/// <summary>
		/// coroWaitAutoHit is non-null only while an IEnumAutoHit is pending, which keeps at most
		/// one running.
		/// </summary>
		public void StartAutoHit(bool start)
		{
			if (start)
			{
				if (coroWaitAutoHit != null)
				{
					return;
				}
				coroWaitAutoHit = StartCoroutine(IEnumAutoHit());
			}
			else if (coroWaitAutoHit != null)
			{
				StopCoroutine(coroWaitAutoHit);
				coroWaitAutoHit = null;
			}
		}

		/// <summary>
		/// Raises a hit one second after starting if GlobalParams.useAutoHit is set, then clears
		/// the handle; if the face stays missing, Update starts another, so hits repeat about once
		/// a second.
		/// </summary>
		public IEnumerator IEnumAutoHit()
		{
			yield return new WaitForSeconds(1f);
			if (GlobalParams.useAutoHit)
			{
				EventManager.inst.Hit();
			}
			coroWaitAutoHit = null;
		}


		public void AfterUpdate()
		{
			// While findFaceLocal has no points, nothing runs and the previous vertices and
			// extremes stay in place.
			if (findFaceLocal.pointsToOBVOVANFace.Length != 0)
			{
				float x = 0f;
				float y = 0f;
				// Index i normally takes the stabilized point named by correct[i]. Indices 49 to
				// 55 are built from other points with y lowered by 6 to 11; for 49, x values of
				// 100 and 120 average to 110.
				for (int i = 0; i < PointStabilization.correct.Count; i++)
				{
					if (i >= 49 && i <= 55)
					{
						if (i == 49)
						{
							x = (float)pointStabilization.GetPoint(PointStabilization.correct[42]).x + (float)pointStabilization.GetPoint(PointStabilization.correct[2]).x;
							x *= 0.5f;
							y = (float)pointStabilization.GetPoint(PointStabilization.correct[42]).y - 11f;
						}
						if (i == 50)
						{
							x = (float)pointStabilization.GetPoint(PointStabilization.correct[41]).x;
							y = (float)pointStabilization.GetPoint(PointStabilization.correct[41]).y - 10f;
						}
						if (i == 51)
						{
							x = (float)pointStabilization.GetPoint(PointStabilization.correct[0]).x;
							y = (float)pointStabilization.GetPoint(PointStabilization.correct[0]).y - 10f;
						}
						if (i == 52)
						{
							x = (float)pointStabilization.GetPoint(PointStabilization.correct[5]).x + (float)pointStabilization.GetPoint(PointStabilization.correct[12]).x;
							x *= 0.5f;
							y = (float)pointStabilization.GetPoint(PointStabilization.correct[5]).y - 8f;
						}
						if (i == 53)
						{
							x = (float)pointStabilization.GetPoint(PointStabilization.correct[12]).x;
							y = (float)pointStabilization.GetPoint(PointStabilization.correct[12]).y - 6f;
						}
						if (i == 54)
						{
							x = (float)pointStabilization.GetPoint(PointStabilization.correct[36]).x + (float)pointStabilization.GetPoint(PointStabilization.correct[35]).x;
							x *= 0.5f;
							y = (float)pointStabilization.GetPoint(PointStabilization.correct[36]).y - 8f;
						}
						if (i == 55)
						{
							x = (float)pointStabilization.GetPoint(PointStabilization.correct[35]).x;
							y = (float)pointStabilization.GetPoint(PointStabilization.correct[35]).y - 6f;
						}
					}
					else
					{
						x = (float)pointStabilization.GetPoint(PointStabilization.correct[i]).x;
						y = (float)pointStabilization.GetPoint(PointStabilization.correct[i]).y;
					}
					// Recentres on the frame middle: in a 320 by 240 frame, point (200, 150)
					// becomes (40, 30).
					x -= posCorrectVector3.x;
					y -= posCorrectVector3.y;
					// pointsToSend keeps the recentred point before the side shifts below are
					// added.
					pointsToSend[i] = new OpenCVForUnity.Point(x, y);
					if (isUsecorrectFactor)
					{
						for (int j = 0; j < indexLeft.Count; j++)
						{
							if (i == indexLeft[j])
							{
								x += factorLeft[j];
								break;
							}
						}
						for (int k = 0; k < indexRight.Count; k++)
						{
							if (i == indexRight[k])
							{
								x += factorRight[k];
								break;
							}
						}
					}
					// Only vertices up to the correct count are replaced; any later ones keep the
					// values copied in GetMesh.
					vertices[i] = new Vector3(x, y, 0f);
					// Scaled by 100 so a short holds any coordinate up to about ±327; for example,
					// 40 becomes 4000.
					faceXToSend[i] = (short)(x * 100f);
					faceYToSend[i] = (short)(y * 100f);
				}
				mesh.vertices = vertices;
				FindMaxMinCoordFace();
			}
		}

		/// <summary>
		/// Finds the vertex with the largest and smallest x and y; strict comparisons mean ties
		/// keep the lowest index.
		/// </summary>
		public void FindMaxMinCoordFace()
		{
			double minX = float.MaxValue;
			double maxX = float.MinValue;
			double minY = float.MaxValue;
			double maxY = float.MinValue;
			int minYIndex = 0;
			int maxYIndex = 0;
			int minXIndex = 0;
			int maxXIndex = 0;
			for (int i = 0; i < mesh.vertices.Length; i++)
			{
				if (vertices[i].y > maxY)
				{
					maxY = vertices[i].y;
					maxYIndex = i;
				}
				if (vertices[i].x > maxX)
				{
					maxX = vertices[i].x;
					maxXIndex = i;
				}
				if (vertices[i].y < minY)
				{
					minY = vertices[i].y;
					minYIndex = i;
				}
				if (vertices[i].x < minX)
				{
					minX = vertices[i].x;
					minXIndex = i;
				}
			}
			// The int casts truncate toward zero, so -3.7 becomes -3.
			_minMaxXY = new MinMaxXY
			{
				maxXx = (int)vertices[maxXIndex].x,
				maxXy = (int)vertices[maxXIndex].y,
				maxYx = (int)vertices[maxYIndex].x,
				maxYy = (int)vertices[maxYIndex].y,
				minXx = (int)vertices[minXIndex].x,
				minXy = (int)vertices[minXIndex].y,
				minYx = (int)vertices[minYIndex].x,
				minYy = (int)vertices[minYIndex].y
			};
			// quadFace and the first four cubes get the same points: extreme vertex times local
			// scale, times 1.1; vertex (40, 30) at scale (2, 2) gives (88, 66). listTempCube needs
			// at least four entries.
			float margin = 1.1f;
			quadFace[0] = new Vector3(vertices[maxYIndex].x * base.transform.localScale.x, vertices[maxYIndex].y * base.transform.localScale.y, 0f) * margin;
			quadFace[1] = new Vector3(vertices[maxXIndex].x * base.transform.localScale.x, vertices[maxXIndex].y * base.transform.localScale.y, 0f) * margin;
			quadFace[2] = new Vector3(vertices[minYIndex].x * base.transform.localScale.x, vertices[minYIndex].y * base.transform.localScale.y, 0f) * margin;
			quadFace[3] = new Vector3(vertices[minXIndex].x * base.transform.localScale.x, vertices[minXIndex].y * base.transform.localScale.y, 0f) * margin;
			listTempCube[0].transform.position = new Vector3(vertices[maxYIndex].x * base.transform.localScale.x, vertices[maxYIndex].y * base.transform.localScale.y, 0f) * margin;
			listTempCube[1].transform.position = new Vector3(vertices[maxXIndex].x * base.transform.localScale.x, vertices[maxXIndex].y * base.transform.localScale.y, 0f) * margin;
			listTempCube[2].transform.position = new Vector3(vertices[minYIndex].x * base.transform.localScale.x, vertices[minYIndex].y * base.transform.localScale.y, 0f) * margin;
			listTempCube[3].transform.position = new Vector3(vertices[minXIndex].x * base.transform.localScale.x, vertices[minXIndex].y * base.transform.localScale.y, 0f) * margin;
		}

		/// <summary>
		/// True when v3 lies strictly inside the box bounded by quadFace's top and bottom y and
		/// right and left x. The box encloses the four points, so corners outside the face still
		/// count, and z is ignored.
		/// </summary>
		public bool CheckCollision(Vector3 v3)
		{
			if (v3.y < quadFace[0].y && v3.y > quadFace[2].y && v3.x < quadFace[1].x && v3.x > quadFace[3].x)
			{
				return true;
			}
			return false;
		}
	}
}

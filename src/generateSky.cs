/*
 * Animates a mesh as a wavy sky by blending vertex heights between two height maps. Each map gives
 * random heights to the grid's border and fills the interior by smoothstep blending between
 * opposite edges. Awake shapes the mesh from a first map and prepares the next one. Every
 * secToGenerate seconds the current target becomes the starting map and a new target is made,
 * while Update lerps each vertex between the two.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(MeshFilter))]
public class generateSky : MonoBehaviour
{
    private MeshFilter filter;
    private List<Vector3> vertex;

    /// <summary>
    /// The target heights; lastMap holds the previous target the mesh blends from.
    /// </summary>
    private float[,] highMap;
    private float[,] lastMap;

    [Header("Tamanho do plano do ceu")]
    [Tooltip("Tem de ser quadrado (valor tem de ser impar)")]
    public int gridSize = 100;

    [Header("Variaçao de altura ceu")]
    public float minHigh = -20f;
    [Header("Variaçao de altura ceu")]
    public float maxHigh = 20f;

    [Header("Tempo em segundos")]
    public float secToGenerate;

    private float timerToGenerate;

    private float[,] XInterpolation;
    private float[,] YInterpolation;

    private float distanceFactorLeft;
    private float distanceFactorRight;
    private float bilinearValueLeft;
    private float bilinearValueRight;

    private void Awake()
    {
        highMap = new float[gridSize, gridSize];
        lastMap = new float[gridSize, gridSize];

        filter = GetComponent<MeshFilter>();

        FillMap();

        Generate();
    }
        
    private void Update()
    {
        if (timerToGenerate / secToGenerate >= 1)
        {
            timerToGenerate = 0;
            // The old target becomes the start of the next blend, so the mesh continues from where
            // it is.
            FillMap();
        }
        else
        {
            timerToGenerate += Time.deltaTime;
        }

        UpdateMesh();
    }

    private void UpdateMesh()
    {
        vertex.Clear();
        vertex = filter.mesh.vertices.ToList();
        int index = 0;
        for (int i = 0; i < gridSize; i++)
        {
            for (int j = 0; j < gridSize; j++)
            {
                // Vertex index i * gridSize + j takes cell [i, j], so the mesh needs at least
                // gridSize² vertices; Mathf.Lerp clamps the ratio, so a value slightly above 1
                // just before a refresh shows the target map.
                vertex[index] = new Vector3(vertex[index].x, Mathf.Lerp(lastMap[i, j], highMap[i, j], timerToGenerate / secToGenerate), vertex[index].z);
                index++;
            }
        }

        filter.mesh.SetVertices(vertex);
    }

    private void FillMap()
    {
        // Copy taken before the border is rerolled.
        lastMap = (float[,])highMap.Clone();
        for (int i = 0; i < gridSize; i++)
            {
               for (int j = 0; j < gridSize; j++)
               {
                    if (i == 0 || i == gridSize - 1 || j == 0 || j == gridSize - 1)
                    {
                        highMap[i, j] = Random.Range(minHigh, maxHigh);
                    }
               }
               
            }

        XInterpolation = (float[,])highMap.Clone();
        YInterpolation = (float[,])highMap.Clone();

        for (int i = 1; i < gridSize - 1; i++)
        {
            for (int j = 1; j < gridSize - 1; j++)
            {
                // t = j / gridSize feeds the smoothstep 3t² − 2t³, and the weights for t and 1 − t
                // always sum to 1. Example with gridSize 100 and j 50: both weights are 0.5, so
                // the cell is the mean of the two border cells in its row.
                distanceFactorRight = (float)j / gridSize;
                distanceFactorLeft = 1 - distanceFactorRight;

                bilinearValueLeft = -2 * Mathf.Pow(distanceFactorLeft, 3) + 3 * Mathf.Pow(distanceFactorLeft, 2);
                bilinearValueRight = -2 * Mathf.Pow(distanceFactorRight, 3) + 3 * Mathf.Pow(distanceFactorRight, 2);

                YInterpolation[i, j] = bilinearValueLeft * highMap[i, 0] + bilinearValueRight * highMap[i, gridSize - 1];
            }
        }

        // The same blend runs down each column between the top and bottom border rows; the
        // transposed index [j, i] puts the weight from j on the first index.
        for (int i = 1; i < gridSize - 1; i++)
        {
            for (int j = 1; j < gridSize - 1; j++)
            {
                distanceFactorRight = (float)j / gridSize;
                distanceFactorLeft = 1 - distanceFactorRight;

                bilinearValueLeft = -2 * Mathf.Pow(distanceFactorLeft, 3) + 3 * Mathf.Pow(distanceFactorLeft, 2);
                bilinearValueRight = -2 * Mathf.Pow(distanceFactorRight, 3) + 3 * Mathf.Pow(distanceFactorRight, 2);

                XInterpolation[j, i] = bilinearValueLeft * highMap[0, i] + bilinearValueRight * highMap[gridSize - 1, i];
            }
        }

        for (int i = 1; i < gridSize - 1; i++)
        {
            for (int j = 1; j < gridSize - 1; j++)
            {
                // Interior cells are the average of the row and column blends; border cells keep
                // their random values.
                highMap[i, j] = (XInterpolation[i, j] + YInterpolation[i, j]) / 2;
            }
        }
    }


    /// <summary>
    /// Writes the first map straight into the mesh, then calls FillMap so that lastMap matches the
    /// mesh and highMap is the first target Update blends toward.
    /// </summary>
    private void Generate()
    {

        vertex = new List<Vector3>();
        vertex = filter.mesh.vertices.ToList();
        int index = 0;
        for (int i = 0; i < gridSize; i++)
        {
            for (int j = 0; j < gridSize; j++)
            {
                vertex[index] = new Vector3(vertex[index].x, highMap[i, j], vertex[index].z);
                index++;
            }
        }

        filter.mesh.SetVertices(vertex);

        FillMap();
    }

}

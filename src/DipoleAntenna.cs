using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a mesh whose radius in each direction follows a summed field over the wire segments and
/// their mirror images.
/// </summary>
public class DipoleAntenna : MonoBehaviour
{
    [SerializeField]
    private Material radiationPatternMaterial;

    [SerializeField]
    private float frequencyMHz = 100f;

    [SerializeField]
    private float antennaLengthM = 1f;

    [SerializeField]
    private float wireDiameterM = 0.01f;

    [SerializeField]
    private int numberOfSegments = 20;

    [SerializeField]
    private float groundPlaneDistanceM = 5f;

    private Mesh mesh;
    private Vector3[] vertices;
    private int[] triangles;
    // Use this for initialization
    void Start()
    {
        // Create the mesh
        mesh = new Mesh();
        // Needs MeshFilter and MeshRenderer on the same object.
        GetComponent<MeshFilter>().mesh = mesh;
        GetComponent<MeshRenderer>().material = radiationPatternMaterial;

        // Generate the antenna wire segments
        List<WireSegment> segments = GenerateSegments(antennaLengthM, wireDiameterM, numberOfSegments);

        // Calculate the initial radiation pattern
        CalculateRadiationPattern(segments);
    }

    // Update is called once per frame
    void Update()
    {
        // For this example, we'll just recalculate the radiation pattern every frame
        List<WireSegment> segments = GenerateSegments(antennaLengthM, wireDiameterM, numberOfSegments);
        // Rebuilt every frame so inspector edits appear live, at the cost of 5000 directions times
        // segments times two per frame.
        CalculateRadiationPattern(segments);
    }

    /// <summary>
    /// Splits the wire along x and centers it on the origin; with length 1 and 20 segments each
    /// piece is 0.05 long, from -0.5 to 0.5.
    /// </summary>
    private List<WireSegment> GenerateSegments(float antennaLength, float wireDiameter, int numberOfSegments)
    {
        List<WireSegment> segments = new List<WireSegment>();

        // numberOfSegments of zero gives a division by zero here.
        float segmentLength = antennaLength / numberOfSegments;
        float segmentRadius = wireDiameter / 2;

        for (int i = 0; i < numberOfSegments; i++)
        {
            Vector3 startPosition = new Vector3(-antennaLength / 2 + i * segmentLength, 0, 0);
            Vector3 endPosition = new Vector3(-antennaLength / 2 + (i + 1) * segmentLength, 0, 0);
            segments.Add(new WireSegment(startPosition, endPosition, segmentRadius));
        }

        return segments;
    }

    /// <summary>
    /// Holds one piece of wire; Length is derived once from the two end points.
    /// </summary>
    private class WireSegment
    {
        public Vector3 StartPosition { get; set; }
        public Vector3 EndPosition { get; set; }
        public float Length { get; set; }
        public float Radius { get; set; }

        public WireSegment(Vector3 startPosition, Vector3 endPosition, float radius)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
            Length = Vector3.Distance(startPosition, endPosition);
            Radius = radius;
        }
    }

    private void CalculateRadiationPattern(List<WireSegment> segments)
    {
        // Define the number of subdivisions used to approximate the sphere
        int numPhiSubdivisions = 100;
        int numThetaSubdivisions = 50;

        // Calculate the angle step sizes for the sphere subdivisions
        float phiStep = 360f / numPhiSubdivisions;
        float thetaStep = 180f / numThetaSubdivisions;

        // Calculate the wave number
        float lambda = 300f / frequencyMHz;
        float k = 2 * Mathf.PI / lambda;

        // Calculate the amplitude at the ground plane
        float groundPlaneAmplitude = lambda * numberOfSegments;

        // Calculate the vertices of the sphere
        vertices = new Vector3[1 + numPhiSubdivisions * numThetaSubdivisions];
        vertices[0] = Vector3.zero;
        int v = 1;
        for (int thetaIndex = 0; thetaIndex < numThetaSubdivisions; thetaIndex++)
        {
            float theta = thetaIndex * thetaStep * Mathf.Deg2Rad;
            for (int phiIndex = 0; phiIndex < numPhiSubdivisions; phiIndex++)
            {
                // Every ring starts with phi 0, matching the wraparound in the triangle loop.
                float phi = phiIndex * phiStep * Mathf.Deg2Rad;

                // Calculate the electric field at this point in the far-field region
                float totalField = 0;
                foreach (WireSegment segment in segments)
                {
                    float segmentField = Mathf.Sin(k * Vector3.Dot(segment.StartPosition, new Vector3(Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Sin(phi) * Mathf.Sin(theta), Mathf.Cos(theta))));
                    totalField += (segment.Length * segmentField * Mathf.Sin(phi));

                    // Add the effect of the ground plane
                    WireSegment imageSegment = new WireSegment(
                        new Vector3(segment.StartPosition.x, -segment.StartPosition.y - 2 * groundPlaneDistanceM, 0),
                        new Vector3(segment.EndPosition.x, -segment.EndPosition.y - 2 * groundPlaneDistanceM, 0),
                        segment.Radius
                    );
                    float imageField = Mathf.Sin(k * Vector3.Dot(imageSegment.StartPosition, new Vector3(Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Sin(phi) * Mathf.Sin(theta), Mathf.Cos(theta))));
                    totalField += (imageSegment.Length * imageField * Mathf.Sin(phi));
                }

                // Calculate the vertex position for this subdivision of the sphere
                float r = groundPlaneAmplitude * Mathf.Abs(totalField);
                vertices[v] = r * new Vector3(Mathf.Cos(phi) * Mathf.Sin(theta), Mathf.Sin(phi) * Mathf.Sin(theta), Mathf.Cos(theta));

                // Increment the vertex index
                v++;
            }
        }

        // Calculate the triangles of the sphere
        triangles = new int[6 * numPhiSubdivisions * (numThetaSubdivisions - 1)];
        for (int thetaIndex = 0; thetaIndex < numThetaSubdivisions - 1; thetaIndex++)
        {
            for (int phiIndex = 0; phiIndex < numPhiSubdivisions; phiIndex++)
            {
                int bottomLeft = thetaIndex * numPhiSubdivisions + phiIndex + 1;
                // The modulo wraps the last column back to the first so each ring closes.
                int bottomRight = thetaIndex * numPhiSubdivisions + (phiIndex + 1) % numPhiSubdivisions + 1;
                if (thetaIndex == 0)
                {
                    // If we're at the top of the sphere, we need to connect the first vertex to the last two
                    triangles[6 * phiIndex] = 0;
                    triangles[6 * phiIndex + 1] = bottomLeft;
                    triangles[6 * phiIndex + 2] = bottomRight;
                }
                else
                {
                    // Otherwise, we connect the two bottom vertices to the corresponding two vertices in the row above us
                    int i = 6 * (numPhiSubdivisions * thetaIndex + phiIndex);
                    triangles[i] = bottomLeft;
                    triangles[i + 1] = bottomLeft + numPhiSubdivisions;
                    triangles[i + 2] = bottomRight;
                    triangles[i + 3] = bottomRight;
                    triangles[i + 4] = bottomLeft + numPhiSubdivisions;
                    triangles[i + 5] = bottomRight + numPhiSubdivisions;
                }
            }
        }

        // Set the mesh data
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
    }

}

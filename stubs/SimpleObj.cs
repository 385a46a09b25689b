// Replacement for the SimpleObj asset package's OBJLoader: reads the v and f lines of an .obj file
// into a new GameObject, named after the file, with a MeshFilter whose mesh holds them.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Assets.SimpleObj
{
    public static class OBJLoader
    {
        public static GameObject LoadOBJFile(string fn)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            foreach (string line in File.ReadLines(fn))
            {
                string[] words = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "v")
                {
                    vertices.Add(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)));
                }
                else if (words[0] == "f")
                {
                    // A face of more corners is cut into a fan of triangles around its first corner.
                    for (int i = 3; i < words.Length; i++)
                    {
                        triangles.Add(corner(words[1], vertices.Count));
                        triangles.Add(corner(words[i - 1], vertices.Count));
                        triangles.Add(corner(words[i], vertices.Count));
                    }
                }
            }
            GameObject obj = new GameObject(Path.GetFileNameWithoutExtension(fn));
            obj.AddComponent<MeshFilter>().mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            return obj;
        }

        // "v/vt/vn" counts from 1; a negative index counts back from the last vertex read.
        static int corner(string word, int vertexCount)
        {
            int index = int.Parse(word.Split('/')[0], CultureInfo.InvariantCulture);
            return index < 0 ? vertexCount + index : index - 1;
        }
    }
}

using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;


[CustomEditor(typeof(Repeater))]
public class RepeaterEditor : Editor
{
    public override void OnInspectorGUI()
    {

        DrawDefaultInspector();

        Repeater myTarget = (Repeater)target;

        if (GUILayout.Button("Create"))
            myTarget.Create();
        if (GUILayout.Button("Clear"))
            myTarget.Clear();
    }
}
#endif


public class Repeater : MonoBehaviour
{
    public int Before;
    public int After;
    public Vector2 Variation;
    public Vector2 Offset;
    public bool Horizonzal = true;

    private Random _rand;



    public void Create()
    {
        Clear();

        var size = GetComponent<SpriteRenderer>().size;

        var copy = Instantiate(gameObject);

        for (int i = copy.transform.childCount - 1; i >= 0; --i)
        {
            DestroyImmediate(copy.transform.GetChild(i).gameObject);
        }

        for (int i = 1; i < Before + 1; ++i)
        {
            var rand = new Vector2(Random.Range(-Variation.x, Variation.x), Random.Range(-Variation.y, Variation.y));

            var obj = Instantiate(copy);
            obj.transform.SetParent(transform);

            if (Horizonzal)
                obj.transform.position = new Vector3(transform.position.x - (size.x + Offset.x) * i + rand.x,
                    transform.position.y + rand.y, transform.position.z);
            else
                obj.transform.position = new Vector3(transform.position.x + rand.x,
                    transform.position.y - (size.y + Offset.y) * i + rand.y, transform.position.z);
        }

        for (int i = 1; i < After + 1; ++i)
        {
            var rand = new Vector2(Random.Range(-Variation.x, Variation.x), Random.Range(-Variation.y, Variation.y));

            var obj = Instantiate(copy);
            obj.transform.SetParent(transform);

            if (Horizonzal)
                obj.transform.position = new Vector3(transform.position.x + (size.x + Offset.x) * i + rand.x,
                    transform.position.y + rand.y, transform.position.z);
            else
                obj.transform.position = new Vector3(transform.position.x + rand.x,
                    transform.position.y + (size.y + Offset.y) * i + rand.y, transform.position.z);
        }

        DestroyImmediate(copy);
    }

    public void Clear()
    {
        for (int i = transform.childCount-1; i >= 0; --i)
        {
            DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }
}

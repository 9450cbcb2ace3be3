/*
 * Places crater meshes on a planet. makeCraters reads a graphic index and a count from each row
 * and calls makeCrater that many times. Each call builds a child object of the planet with one of
 * the assigned meshes, the planet's crater material and a box collider, moves it by a random
 * offset, turns it toward the planet's centre and mirrors it at random. craterMeshFromFile builds
 * a mesh from a file through WavefrontObj.
 */
using UnityEngine;
public class CraterManager : MonoBehaviour {

    public Mesh[] meshes;

	void Start () {
	
	}
    public Mesh craterMeshFromFile(string file) {
        Debug.Log(file);
        WavefrontObj obj = new WavefrontObj(file);
        return obj.toMesh();
    }
    
    public void makeCraters(ParadigmRowSet craters,PlanetController planet) {
       foreach(ParadigmRow crater in craters) {
            int index = crater.getInt("crater_graphic");
            int num = crater.getInt("number");
            for(int i = 0; i < num; i++) {
                this.makeCrater(index,planet);
            }
       } 
    }
    
    public int makeCrater(int index, PlanetController planet) {
        // An index past the end of the array is clamped to the last mesh. For example, index 7
        // with 5 meshes uses mesh 4, and the clamped index is what gets returned.
        if(index > meshes.Length-1) {
            index = meshes.Length-1;
        }

        GameObject holder = new GameObject();
        holder.transform.parent = planet.transform;
        holder.transform.localPosition = new Vector3(0,0,0);
        holder.tag = "Crater";
        holder.AddComponent("MeshFilter");
        holder.AddComponent("MeshRenderer");
        holder.AddComponent("BoxCollider");
        holder.GetComponent<MeshFilter>().mesh = meshes[index];
        holder.GetComponent<MeshRenderer>().material = planet.craterMaterial;
        holder.transform.localScale =  Vector3.one*SpaceRoomTector.PLANET_SCALE;
        holder.transform.eulerAngles = new Vector3(0,0,0);
        Vector3 vec = Random.insideUnitSphere;
        // The random point inside the unit sphere is scaled to the planet radius times
        // PLANET_SCALE, divided by 100. The world position was reset to the planet's centre just
        // above, so the crater starts within that distance of the centre.
        vec *= (Constants.PLANET_RADIUS* SpaceRoomTector.PLANET_SCALE)/100;
        holder.transform.position += vec;
        holder.transform.LookAt(planet.transform.position);
        // After LookAt points the crater's forward axis at the planet's centre, this 90 degree
        // turn about its own X axis sets its final tilt.
        holder.transform.Rotate(new Vector3(90,0,0),Space.Self);
        holder.transform.localPosition += new Vector3(0.0f,-.015f,0.0f);
        if(Random.value > .5) {
            // A negative X scale mirrors the mesh, which happens on about half of the craters.
            holder.transform.localScale = Vector3.Scale(holder.transform.localScale,new Vector3(-1,1,1));
        }
    
       return index;
    }
	
	void Update () {
	
	}
}

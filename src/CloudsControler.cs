/*
 * Keeps a fixed pool of cloud sprites drifting left past the camera and dims the main light in
 * repeating cycles to suggest cloud shadows. Awake instantiates the pool, and Init spreads the
 * clouds across the view. Process, called by its owner, moves any cloud that has left the left
 * edge back to the right with a fresh height, speed, tint and size. SetCloudsParams changes the
 * shared colour, scale range and shadow flag and reapplies them to every cloud.
 */
using UnityEngine;
using DG.Tweening;

public class CloudsControler : MonoBehaviour 
{
	public Transform ActionCamera;
	public Light GeneralLight;
	public Transform ParentObj;
	public GameObject[] CloudPrefabs;
	public int CloudsCount;
	/// <summary>
	/// The three arrays are parallel: index i refers to the same cloud instance in each.
	/// </summary>
	Rigidbody2D[] Clouds_RigidB;
	Transform[] Clouds_Transform;
	SpriteRenderer[] Clouds_Renderer;
	public float min_velocity = 0.1f;
	public float max_velocity = 1f;
	public float min_y = 2.5f;
	public float max_y = 7f;
	public float left_margin = 5;
	public float right_margin = 5;
	public float offset_range = 10;
	float LeftBound;
	float ScreenHalfWidth;
	float min_a = 0.7f;
	float max_a = 0.9f;
	float SavedSunIntensity;
	/// <summary>
	/// When set, the next CloudsShadow call starts a dimming cycle; that call clears the flag, and
	/// the cycle's completion sets it again.
	/// </summary>
	bool Shadow;
	Vector2 CloudsScale;
	Vector3 tmpV3;
	Color CloudsColor;
	Color tmpCol;
	Sequence SunSeq;

	GameObject CreateGameObject(GameObject obj, bool defaultPos = true, Vector3 pos = new Vector3())
	{
		// With defaultPos false, the prefab's own position replaces pos.
		if(!defaultPos)
			pos = obj.transform.position;
		GameObject tmp = Instantiate(obj, pos, Quaternion.identity) as GameObject;
		tmp.transform.parent = ParentObj;
		return tmp;
	}
	void Awake()
	{
		Clouds_Transform = new Transform[CloudsCount];
		Clouds_RigidB = new Rigidbody2D[CloudsCount];
		Clouds_Renderer = new SpriteRenderer[CloudsCount];
		for(int i = 0; i < CloudsCount; i++)
		{
			// Integer Random.Range excludes its upper bound, so any prefab in the array can be
			// picked.
			Clouds_Transform[i] = CreateGameObject(CloudPrefabs[Random.Range(0,CloudPrefabs.Length)]).transform;
			Clouds_RigidB[i] = Clouds_Transform[i].rigidbody2D;
			Clouds_Renderer[i] = Clouds_Transform[i].GetComponent<SpriteRenderer>();
		}
	}
	public void Init()
	{
		ScreenHalfWidth = GetScreen.width/2;
		RepositionCloud(-1);
		SetCloudSpeed(-1);
		SetCloudsParams(Color.white, Vector2.one, true);
	}
	public void SetCloudsParams(Color col, Vector2 scale, bool shadow, float transitionTime = 0)
	{
		if(SunSeq != null)
			SunSeq.Kill();
		// Returning early when nothing changed avoids rerolling every cloud's alpha and scale on
		// repeated calls with the same weather.
		if(CloudsColor != col || CloudsScale != scale || Shadow != shadow)
		{
			CloudsColor = col;
			CloudsScale = scale;
			Shadow = shadow;
			tmpCol = CloudsColor;
			for(int i = 0; i < Clouds_Renderer.Length; i++)
			{
				ColorClouds(i, transitionTime);
				ScaleClouds(i, transitionTime);
			}
		}
	}
	public void Process()
	{
		// Example: camera at x 0, half width 10 and left_margin 5 give a bound of -15. With the
		// default right_margin and offset_range, a cloud past that bound is moved to between 15
		// and 25.
		LeftBound = ActionCamera.position.x - ScreenHalfWidth - left_margin;
		for(int i = 0; i < Clouds_RigidB.Length; i++)
			if(Clouds_Transform[i].position.x < LeftBound)
			{
				RepositionCloud(i);
				SetCloudSpeed(i);
				ColorClouds(i);
				ScaleClouds(i);
			}
		CloudsShadow();
	}
	void CloudsShadow()
	{
		if(Shadow)
		{
			Shadow = false;
			SavedSunIntensity = GeneralLight.intensity;
			SunSeq = DOTween.Sequence();
			// Integer Random.Range(4,6) yields 4 or 5 seconds. With intensity 0.5, the light dims
			// to between 0.325 and 0.4, then returns to 0.5.
			SunSeq.Append(GeneralLight.DOIntensity(Random.Range(SavedSunIntensity*0.65f, SavedSunIntensity*0.8f), Random.Range(4,6)));
			SunSeq.Append(GeneralLight.DOIntensity(SavedSunIntensity, Random.Range(4,6)));
			SunSeq.AppendInterval(Random.Range(0.5f,1f));
			SunSeq.OnComplete(()=>{Shadow = true;});
		}
	}
	void ScaleClouds(int index, float transitionTime = 0)
	{
		// CloudsScale.x and CloudsScale.y act as the minimum and maximum of one uniform scale
		// factor.
		if(transitionTime > 0)
			Clouds_Transform[index].DOScale(Vector3.one * Random.Range(CloudsScale.x, CloudsScale.y), transitionTime);
		else
			Clouds_Transform[index].localScale = Vector3.one * Random.Range(CloudsScale.x, CloudsScale.y);
	}
	void RepositionCloud(int index)
	{
		// A negative index repositions the whole pool over the visible width plus the right margin
		// and offset range, so clouds are already on screen after Init.
		if(index < 0)
		{
			float leftX = ActionCamera.position.x - ScreenHalfWidth + left_margin;
			float rightX = ActionCamera.position.x + ScreenHalfWidth + right_margin + offset_range;
			foreach(Transform tmp in Clouds_Transform)
			{
				tmpV3 = tmp.position;
				tmpV3.x = Random.Range(leftX, rightX);
				tmpV3.y = Random.Range(min_y, max_y);
				tmp.position = tmpV3;
			}
		}
		else
		{
			tmpV3 = Clouds_Transform[index].position;
			tmpV3.x = ActionCamera.position.x + ScreenHalfWidth + right_margin + Random.Range(0, offset_range);
			tmpV3.y = Random.Range(min_y, max_y);
			Clouds_Transform[index].position = tmpV3;
		}
	}
	void SetCloudSpeed(int index)
	{
		// Vector3.left converts to the Vector2 velocity, so clouds move only leftwards, at a
		// random speed between min_velocity and max_velocity.
		if(index < 0)
			foreach(Rigidbody2D tmp in Clouds_RigidB)
				tmp.velocity = Vector3.left * Random.Range(min_velocity, max_velocity);
		else
			Clouds_RigidB[index].velocity = Vector3.left * Random.Range(min_velocity, max_velocity);
	}
	public void ColorClouds(int index, float transitionTime = 0)
	{
		tmpCol = CloudsColor;
		// Each cloud gets its own alpha between 0.7 and 0.9.
		tmpCol.a = Random.Range(min_a, max_a);
		if(transitionTime > 0)
			Clouds_Renderer[index].DOColor(tmpCol, transitionTime);
		else
			Clouds_Renderer[index].color = tmpCol;
	}
	void bk()
	{
		Shadow = true;
	}
}

/*
 * Turns this object to follow the RotationInitiator's view once that view leaves a window framed
 * by two marker transforms. Start records the initiator's starting forward and this object's
 * rotation, and turns the markers into horizontal and vertical angle limits. Each frame, Update
 * compares the current view angles with those limits. Past a limit, yaw or pitch is taken from the
 * initiator, either directly (Keyhole) or by interpolation (Elastic). Within a limit, the object
 * eases back toward its starting rotation.
 */
using UnityEngine;
using R4;

public class DelayedRotation : MonoBehaviour
{
	public enum RotationType
	{
			None,
			Keyhole,
			Elastic
	}
	public Transform RotationInitiator;
	public Transform LLMarker;
	public Transform RTMarker;
	public RotationType VerticalRotation = RotationType.Keyhole;
	public RotationType HorizontalRotation = RotationType.Keyhole;
	public float ElasticK = 50;

	private Vector3 _originalForward;
	private Quaternion _originalRotation;
	private float _backCorrectionK = 10;

	private bool _inRotationHZone;
	private bool _inRotationVZone;
	private float _hAngleLimit;
	private float _vAngleLimit;
	private float _hEnterSign = 1;
	private float _vEnterSign = 1;


	private void Start()
	{
		if(RotationInitiator == null)
		{
			Log.Debug("RotationInitiator not found, DelayedRotation disabled.");
			// Without an initiator the component removes itself, so Update never runs against a
			// null transform.
			Destroy(this);
			return;
		}
		_originalForward = RotationInitiator.forward;
		_originalRotation = transform.rotation;
		
		Transform t = RotationInitiator;
		Vector3 ll = LLMarker.position;
		Vector3 rt = RTMarker.position;
		
		Vector3 lpos = new Vector3(ll.x, t.position.y, ll.z);
		Vector3 o = _originalForward;
		Vector3 a = Vector3.Normalize(lpos-t.position);
		// The horizontal limit is the angle from the starting forward to the LLMarker, with the
		// marker moved to the initiator's height.
		_hAngleLimit = Vector3.Angle(o,a);
		
		// The initiator's x is kept so that this limit measures only pitch toward the RTMarker.
		Vector3 tpos = new Vector3(t.position.x, rt.y, rt.z);
		a = Vector3.Normalize(tpos-t.position);
		_vAngleLimit = Vector3.Angle(o,a);
	}
	
	//Возвращает угол от оригинального направления взгляда до текущего 
	private float GetHAngle()
	{
		// Only x and z are used, and the result runs from 0 to 180 degrees with no side.
		Vector2 o = new Vector2(_originalForward.x, _originalForward.z);
		Vector2 n = new Vector2(RotationInitiator.forward.x, RotationInitiator.forward.z);
		return Vector2.Angle(o,n);
	}
	//Возвращает тренд вектора по биссектрисе угла от оригинального направления взгляда до текущего 
	//(Направление, в котором нужно двигаться чтобы скомпенсировать это отклонение)
	private float GetHTrend()
	{
		// The two 2D vectors become 3D vectors with z of 0, so the cross product's z is a signed
		// value whose sign tells which side the view turned to.
		float cz = Vector3.Cross(new Vector2(_originalForward.x, _originalForward.z), new Vector2(RotationInitiator.forward.x, RotationInitiator.forward.z)).z;
		return cz;
	}

	//Возвращает угол от оригинального направления взгляда до текущего 
	private float GetVAngle()
	{
		Vector2 o = new Vector2(_originalForward.y, _originalForward.z);
		Vector2 n = new Vector2(RotationInitiator.forward.y, RotationInitiator.forward.z);
		return Vector2.Angle(o,n);
	}
	//Возвращает тренд вектора по биссектрисе угла от оригинального направления взгляда до текущего 
	//(Направление, в котором нужно двигаться чтобы скомпенсировать это отклонение)
	private float GetVTrend()
	{
		float cz = Vector3.Cross(new Vector2(_originalForward.y, _originalForward.z), new Vector2(RotationInitiator.forward.y, RotationInitiator.forward.z)).z;
		return cz;
	}

	private void Update()
	{
		float va = GetVAngle();
		float ha = GetHAngle();
		
		bool inh = ha>_hAngleLimit;
		bool inv = va>_vAngleLimit;
		
		if(inh && !_inRotationHZone)
		{
			// The side is fixed when the view first crosses the limit and is kept until the view
			// returns. This stops the target offset from flipping while the view stays outside.
			_hEnterSign = GetHTrend()>0?1:-1;
		}
		_inRotationHZone = inh;
		if(inv && !_inRotationVZone)
		{
			_vEnterSign = GetVTrend()>0?-1:1; //The inversion of vertical trend sign
		}
		_inRotationVZone = inv;

		Vector3 rotacc;

		if(HorizontalRotation != RotationType.None)
		{
			if(_inRotationHZone)
			{
				// Example: initiator yaw 30, limit 20 and sign 1 give a yaw of 230.
				float yrot = 180+RotationInitiator.rotation.eulerAngles.y+_hEnterSign*_hAngleLimit;
				Vector3 ea = transform.rotation.eulerAngles;
				Vector3 naea = new Vector3(ea.x, yrot, ea.z);
				if(HorizontalRotation ==  RotationType.Elastic)
				{
					// The step grows with frame time. With ElasticK 50 and 0.02 s it reaches 1,
					// which makes Lerp jump straight to the target, because Lerp clamps above 1.
					float k = ElasticK*Time.smoothDeltaTime;
					transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(naea), k);
				}
				else if(HorizontalRotation ==  RotationType.Keyhole)
				{
					transform.rotation =  Quaternion.Euler(naea);
				}
			}
			else
			{
				// The current pitch is kept while yaw and roll ease back to their start values at
				// _backCorrectionK times the frame time.
				rotacc = _originalRotation.eulerAngles;
				rotacc.x = transform.rotation.eulerAngles.x;
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rotacc), Time.smoothDeltaTime*_backCorrectionK);
			}
		}
		
		if(VerticalRotation != RotationType.None)
		{
			if(_inRotationVZone)
			{
				// Example: pitch 10, limit 15 and sign -1 give 365, which Euler treats the same as
				// 5.
				float xrot = 360-(RotationInitiator.rotation.eulerAngles.x+_vEnterSign*_vAngleLimit);
				Vector3 ea = transform.rotation.eulerAngles;
				Vector3 naea = new Vector3(xrot, ea.y, ea.z);
				if(VerticalRotation ==  RotationType.Elastic)
				{
					float k = ElasticK*Time.smoothDeltaTime;
					transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(naea), k);
				}
				else if(VerticalRotation ==  RotationType.Keyhole)
				{
					transform.rotation =  Quaternion.Euler(naea);
				}
			}
			else
			{
				rotacc = _originalRotation.eulerAngles;
				// This mirrors the horizontal case: the current yaw is kept while pitch and roll
				// ease back.
				rotacc.y = transform.rotation.eulerAngles.y;
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rotacc), Time.smoothDeltaTime*_backCorrectionK);
			}
		}
	}
	
	void OnDrawGizmos()
	{
		Vector3 llp = LLMarker.position;
		Vector3 rtp = RTMarker.position;
		
		Vector3 lupos = new Vector3(llp.x, rtp.y, llp.z);
		Vector3 rtpos = new Vector3(rtp.x, llp.y, rtp.z);
		
		Transform T = RotationInitiator;
		Vector3 lvpos = new Vector3(llp.x, T.position.y, llp.z);
		
		Gizmos.DrawLine(T.position, T.position+10*T.forward);
		Gizmos.DrawLine(T.position, T.position+10*Vector3.Normalize(lvpos-T.position));
		Gizmos.DrawLine(T.position, T.position+10*Vector3.Normalize(lupos-T.position));
		
		Gizmos.color = Color.yellow;
		
		Gizmos.DrawLine(llp, rtpos);
		Gizmos.DrawLine(rtp, lupos);
		Gizmos.DrawLine(llp, lupos);
		Gizmos.DrawLine(rtpos, rtp);
		
		Gizmos.DrawWireSphere(llp, 0.1f);
		Gizmos.DrawWireSphere(rtp, 0.1f);
	}
}

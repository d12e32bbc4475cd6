/*
 * Bends a curved-world shader controller based on how far the camera target has moved forward.
 * Each frame, Update anchors the bend to the target's z position. While the level end is more than
 * 300 units ahead, Update applies a bend chosen by the current state and records the strength it
 * used. Within the last 300 units, it fades those recorded strengths to zero. SetUpRandomCurve
 * picks a new state, and EnableCurvedWorld toggles bending; both are static and act through the
 * instance stored in Awake, so a manager must already be awake in the scene.
 */
using UnityEngine;
using VacuumShaders.CurvedWorld;


public class SC_CurvedWorldManager : MonoBehaviour
{
    private static SC_CurvedWorldManager _instance;
    public Transform t_camera_target;
    public enum e_curved_state
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
        ZigZagHor = 5,
        UpDown = 6,
        All = 7,
    }

    public e_curved_state cur_curved_state;

    /// <summary>
    /// Length of the fade: it begins _f_end_distance + 100 units before the end and finishes 100
    /// units before it.
    /// </summary>
    private float _f_end_distance = 200;
    public AnimationCurve ac_curve;

    /// <summary>
    /// Last bend strengths applied on each axis; the end-of-level fade starts from these, so every
    /// branch that sets a bend also stores its value here.
    /// </summary>
    float _f_left_right_size;
    float _f_up_down_size;

    float _step;
    float _step_start;
    float _direction;


    void Awake ()
	{
	    _instance = this;
	}

    void Start ()
    {
        // Bending stays off until EnableCurvedWorld(true) is called.
        CurvedWorld_Controller.current.DisableBend();
    }
	
	void Update ()
	{
        CurvedWorld_Controller.current.SetUpDownOffset(t_camera_target.position.z);
        CurvedWorld_Controller.current.SetLeftRightOffset(t_camera_target.position.z);

	    // For example, with the end at z 1000 the bend holds while the target is below z 700. At z
	    // 800 the fade factor is (800 - 700) / 200 = 0.5, giving half strength. From z 900 on,
	    // Lerp clamps the factor to 1, so the bend is zero.
	    if (EndLevel.Instance.transform.position.z - t_camera_target.position.z > _f_end_distance + 100)
	    {
	        switch (_instance.cur_curved_state)
	        {
	            case e_curved_state.Up:
	                CurvedWorld_Controller.current.SetUpDown(0.5f);
	                _f_up_down_size = 0.5f;
	                break;
	            case e_curved_state.Down:
	                CurvedWorld_Controller.current.SetUpDown(-1f);
	                _f_up_down_size = -1f;
	                break;
	            case e_curved_state.Left:
	                CurvedWorld_Controller.current.SetLeftRight(1f);
	                _f_left_right_size = 1f;
	                break;
	            case e_curved_state.Right:
	                CurvedWorld_Controller.current.SetLeftRight(-0.5f);
	                _f_left_right_size = -0.5f;
	                break;
	            case e_curved_state.None:
	                _f_up_down_size = 0f;
	                _f_left_right_size = 0f;
	                break;

	            // Samples the curve once per 500-unit stretch of z. At z 1250, (1250 % 500) / 500
	            // = 0.5, so the curve value at 0.5 blends between 1 and -0.5. UpDown has no case
	            // here, so it leaves the bend unchanged.
	            case e_curved_state.ZigZagHor:
	                CurvedWorld_Controller.current.SetLeftRight(Mathf.Lerp(1f, -0.5f,
	                    ac_curve.Evaluate((t_camera_target.position.z % 500) / 500)));
	                _f_left_right_size = Mathf.Lerp(1f, -0.5f, ac_curve.Evaluate((t_camera_target.position.z % 500) / 500));
	                break;

	            case e_curved_state.All:
	                CurvedWorld_Controller.current.SetUpDown(Mathf.Lerp(-1f, 0.5f,
	                    ac_curve.Evaluate((t_camera_target.position.z % 500) / 500)));
	                _f_up_down_size = Mathf.Lerp(-1f, 0.5f, ac_curve.Evaluate((t_camera_target.position.z % 500) / 500));
	                break;
	        }
	    }
	    else
	    {
	        CurvedWorld_Controller.current.leftRightSize = Mathf.Lerp(_f_left_right_size, 0,
	            (t_camera_target.position.z - (EndLevel.Instance.transform.position.z - (_f_end_distance + 100))) /
	            _f_end_distance);

	        CurvedWorld_Controller.current.upDownSize = Mathf.Lerp(_f_up_down_size, 0,
	            (t_camera_target.position.z - (EndLevel.Instance.transform.position.z - (_f_end_distance + 100))) / _f_end_distance);
	    }
	}


    public static e_curved_state SetUpRandomCurve()
    {
        CurvedWorld_Controller.current.SetUpDown(0f);
        CurvedWorld_Controller.current.SetLeftRight(0f);

        _instance._f_up_down_size = 0;
        _instance._f_left_right_size = 0;

        // Int Random.Range excludes 5, so the non-None result is only Up, Down, Left or Right,
        // never ZigZagHor, UpDown or All.
        if (Random.value < 0.5f)
            _instance.cur_curved_state = e_curved_state.None;
        else
            _instance.cur_curved_state = (e_curved_state) Random.Range(1, 5);

        // The stored sizes stay 0 until Update next runs outside the fade zone.
        switch (_instance.cur_curved_state)
        {
            case e_curved_state.Up:
                CurvedWorld_Controller.current.SetUpDown(0.5f);
                break;
            case e_curved_state.Down:
                CurvedWorld_Controller.current.SetUpDown(-1f);
                break;
            case e_curved_state.Left:
                CurvedWorld_Controller.current.SetLeftRight(1f);
                break;
            case e_curved_state.Right:
                CurvedWorld_Controller.current.SetLeftRight(-0.5f);
                break;
            case e_curved_state.None:

                break;

            case e_curved_state.ZigZagHor:
                break;
            case e_curved_state.UpDown:
                break;
            case e_curved_state.All:
                break;
        }
        return _instance.cur_curved_state;
    }


    /// <summary>
    /// True turns bending on; false turns it off.
    /// </summary>
    public static void EnableCurvedWorld(bool _b)
    {
        if (_b)
            CurvedWorld_Controller.current.EnableBend();
        else
            CurvedWorld_Controller.current.DisableBend();
    }
}

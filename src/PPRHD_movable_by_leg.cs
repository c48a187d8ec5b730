/*
 * Moves a rigidbody platform a fixed distance along a configured direction, or back to its start,
 * by tweening it after a delay. move is the gated entry point: it ignores calls once the platform
 * has moved, and, when configured, calls made while the player is in front of it. The manual
 * methods skip those checks and can move the platform repeatedly. Start must run first, because it
 * caches the rigidbody, the start position used for moving back, and the player singleton.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Events;

using UnityEngine.Serialization;
using System.Collections.Generic;
using DG.Tweening;
using DALDELOR.Scripts.ToolsEngine;
using UnityTimer;


public class PPRHD_movable_by_leg : MonoBehaviour
{
    [HideInInspector]
    public bool moved_already = false;
    [SerializeField]
    private Vector3  move_direction;
    [SerializeField]
    private int      move_amount = 0;
    [SerializeField]
    private float    delay = 0;
    [SerializeField]
    private float    duration = 1;
    [SerializeField]
    private bool     can_be_hit_only_in_behind = false;

    public List<MELDEVO_Action> action_on_move_end = new List<MELDEVO_Action>();

    Vector3          new_position;
    Mesh             gizmo_mesh;
    Vector3          initial_pos;
    Vector3          move_dir;
    Rigidbody        rigidbody;
    bool             deal_damage;
    PPRHD_player_locomotion_rb player;

 
    public void move()
    {
        // Player position in the platform's local space, where a negative z means the player is
        // behind the platform.
        Vector3 player_relative_to_platform = transform.InverseTransformPoint(player.transform.position);
        if (can_be_hit_only_in_behind && player_relative_to_platform.z >= 0.00)
        {
            return;
        }
        if (moved_already)
        {
            return;
        }
       
        move_on();
        deal_damage = true;
    }

    public void manual_move_up()
    {
        move_on();
    }

    public void manual_move_down()
    {
        move_on(false);
    }
   
    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
        initial_pos = transform.position;
        player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
    }
    void OnTriggerEnter(Collider other)
    {

    }

    void move_on( bool onwards = true)
    {
        moved_already = true;

        
		// The direction is taken into local space, and then x and z are negated. Example: with no
		// rotation, move_direction (0,0,1) gives move_dir (0,0,-1), and with move_amount 3 the
		// platform ends 3 units along world -z.
		move_dir = transform.InverseTransformDirection(move_direction).normalized;
	    move_dir.x *= -1;
		move_dir.z *= -1;
        
		

		Timer.Register(delay, () =>
        {
			if (onwards)
	        {
		        // Computed when the timer fires, from the current position, so repeated forward
		        // moves add up.
		        new_position = transform.position + (move_dir * move_amount);
		        rigidbody.DOMove (new_position, duration).SetEase (Ease.Linear).OnComplete (() => {
			        DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.weapon_shake_medium ();
			
			        deal_damage = false;

			        foreach (MELDEVO_Action action in action_on_move_end)
			        {
			        }
		        });
	        }
	        else
	        {
		        // Always returns to the position captured in Start, however many forward moves
		        // came before.
		        rigidbody.DOMove (initial_pos, duration).SetEase (Ease.Linear).OnComplete (() => {
			        DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.weapon_shake_medium ();
			
			        deal_damage = false;
		        });
	        }
			
        });

        
    }

}

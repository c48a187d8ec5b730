/// <summary>
/// Face states in steps of ten, with empty as zero and therefore the default.
/// </summary>
public enum PPRHD_MeatFaceState
{
   empty = 0,
   alive = 10,
   dead = 20,
   normal_paper_state_mask = 30
}

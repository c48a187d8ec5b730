/*
 * Holds the third-person tuning numbers and baked animation data as one ScriptableObject asset,
 * which the static Instance property loads lazily from a Resources folder. Most fields are plain
 * values read elsewhere. The lists hold rows per pose, weapon and model, and the Get methods
 * search them linearly, returning the first row whose key matches and otherwise null or a fixed
 * fallback. Baked holds and shot bones keep one AnimationCurve per vector or quaternion component,
 * and HandHold.Value gives a neutral default for any curve that is null or has no keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Настройки аддона третьего лица, одиночная запись в Resources/Configs/PPRHD_ThirdPersonConfig.asset
/// </summary>
[CreateAssetMenu(fileName = "PPRHD_ThirdPersonConfig", menuName = "DALDELOR/PPRHD_ThirdPersonConfig")]
public class PPRHD_ThirdPersonConfig : ScriptableObject
{
    /// <summary>
    /// Path relative to a Resources folder and without the .asset extension, which is the form
    /// Resources.Load takes. If the asset sits anywhere else, Instance yields null.
    /// </summary>
    private const string ResourcePath = "Configs/PPRHD_ThirdPersonConfig";

    /// <summary>
    /// Кости рук и тела клипа из TP_Char.blend
    /// </summary>
    public const string RightHandBone = "hand.R";
    /// <summary>
    /// These hand names, with RightHandBone, are what AimHandBone returns. GetNativeBone's default
    /// result appends the native suffix to them, so hand.L becomes hand.L.native.
    /// </summary>
    public const string LeftHandBone = "hand.L";
    /// <summary>
    /// Body and head share the clip skeleton naming. body is also the bone along which
    /// FlipPivotHeight and SyringeChestHeight are measured.
    /// </summary>
    public const string BodyBone = "body";
    /// <summary>
    /// Кость головы клипа
    /// </summary>
    public const string HeadBone = "head";

    /// <summary>
    /// Суффикс костей своих рук и тела персонажа под костями клипа
    /// </summary>
    private const string NativeSuffix = ".native";

    /// <summary>
    /// Множитель позиций костей в клипах для моделей со скелетом в масштабе 100
    /// </summary>
    public const float SmallRigPositionScale = 0.01f;

    #region Камера

    /// <summary>
    /// Offset is measured from the eye point, so a z of -2.0 starts the camera two meters behind
    /// the eyes before the wall probe pulls it in.
    /// </summary>
    [Header("Camera")]
    [Tooltip("сдвиг камеры от глаз игрока, x вправо к плечу, y вверх, z назад минусом")]
    public Vector3 ShoulderOffset = new Vector3(0.9f, 0.3f, -2.0f);
    [Tooltip("секунды переезда камеры на другое плечо")]
    public float ShoulderSwapTime = 0.18f;
    [Tooltip("секунды переезда камеры между первым и третьим лицом")]
    public float SwitchTime = 0.25f;
    [Tooltip("радиус пробы камеры против стен")]
    public float CollisionRadius = 0.2f;

    /// <summary>
    /// The default 0.4 sits between the 0.25 m voxel size and the 0.49 m capsule radius quoted in
    /// the tooltip.
    /// </summary>
    [Tooltip("метры от стен и потолков, ближе которых камера не встаёт, у самой поверхности запечённый occlusion culling берёт ячейку за стеной и прячет объекты, воксель на всех уровнях 0.25 м, держать меньше радиуса капсулы игрока 0.49")]
    public float OcclusionClearance = 0.4f;
    /// <summary>
    /// Pulling in toward a wall is instant and easing back out is not. At 6 m/s, recovering a 1.8 m
    /// pull-in takes about 0.3 s.
    /// </summary>
    [Tooltip("метры в секунду с которыми камера отъезжает обратно после стены, к стене она прыгает сразу")]
    public float CollisionReturnSpeed = 6.0f;
    [Tooltip("ближе к глазам модель только отбрасывает тень чтобы не закрывать экран")]
    public float HideModelDistance = 0.9f;

    /// <summary>
    /// Added on top of ShoulderOffset. With the defaults the slide view sits 0.5 m higher, which
    /// partly makes up for the 0.75 m eye drop, and 0.4 m farther back.
    /// </summary>
    [Tooltip("сдвиг камеры в подкате поверх сдвига плеча, глаза в подкате опускаются на 0.75 м, y вверх по миру, z назад минусом по горизонтали взгляда, x вправо к плечу")]
    public Vector3 SlideCameraOffset = new Vector3(0.0f, 0.5f, -0.4f);
    [Tooltip("секунды плавного переезда камеры в сдвиг подката и обратно, глаза при подкате опускаются почти сразу, поэтому долгий переезд даст нырок вниз и подъём")]
    public float SlideCameraTime = 0.15f;

    #endregion

    #region Фонарик

    [Header("Flashlight")]
    [Tooltip("метры впереди глаз по лучу фонарика до ближней к телу лампы, в третьем лице фонарик выезжает вперёд, чтобы не светить в модель со спины, в первом лице всё как было")]
    public float FlashlightAhead = 1.0f;
    [Tooltip("метры до стены, ближе которых лампы фонарика не подходят, чтобы не уйти за неё")]
    public float FlashlightWallGap = 0.1f;

    #endregion

    #region Модель

    [Header("Model")]
    public float ModelScale = 1.0f;
    /// <summary>
    /// At 900 degrees per second a half turn of 180 degrees takes 0.2 s.
    /// </summary>
    [Tooltip("градусы в секунду разворота модели к камере, а в подкате по направлению движения")]
    public float TurnSpeed = 900.0f;
    [Tooltip("быстрее этой скорости модель смотрит туда же куда камера, медленнее стоит и камеру можно крутить вокруг")]
    public float FaceCameraSpeed = 1.0f;
    [Tooltip("секунды после выстрела или пинка пока модель смотрит туда же куда камера")]
    public float FaceCameraAfterAction = 1.2f;
    [Tooltip("скорость в м/с на которой Walk играет как в блендере, 9 это бег игрока")]
    public float WalkClipSpeed = 9.0f;
    public float MinWalkTimeScale = 0.6f;
    public float MaxWalkTimeScale = 3.0f;
    /// <summary>
    /// 0.55 of normal height, chosen near the 0.5 crouch capsule quoted in the tooltip.
    /// </summary>
    [Tooltip("высота модели в приседе от обычной, капсула игрока в приседе 0.5, в подкате тоже, пока у позы нет клипа Slide")]
    public float CrouchScaleY = 0.55f;

    [Tooltip("наклон в градусах по направлению бега на полной скорости")]
    public float MoveLean = 8.0f;
    [Tooltip("скорость в м/с на которой наклон по бегу полный")]
    public float MoveLeanSpeed = 14.0f;
    [Tooltip("наклон назад в подкате, пока у позы нет клипа Slide, с ним подкат целиком в клипе")]
    public float SlideLean = 35.0f;
    /// <summary>
    /// By the tooltip's rule, a vertical speed of 10 m/s gives 8 degrees of lean.
    /// </summary>
    [Tooltip("наклон в прыжке на градус за м/с вертикальной скорости, вверх назад, вниз вперёд, пока нет клипов Jump и Fall")]
    public float AirLeanPerSpeed = 0.8f;
    public float MaxAirLean = 14.0f;
    [Tooltip("секунды сглаживания наклонов")]
    public float LeanSmoothTime = 0.12f;
    [Tooltip("градусы на которые тело с головой поворачивается к ходьбе прямо вбок, по диагонали меньше, кисти остаются как были")]
    public float StrafeTurn = 30.0f;
    [Tooltip("секунды сглаживания поворота тела к ходьбе вбок")]
    public float StrafeTurnSmoothTime = 0.15f;

    #endregion

    #region Прыжок и приземление

    [Header("Jump And Landing")]
    [Tooltip("секунды без земли под ногами до клипа Fall, прыжок включает воздух сразу, шаг со ступеньки ниже 0.45 м землю не теряет")]
    public float FallDelay = 0.1f;
    [Tooltip("метры падения от верхней точки, ниже которых приземление не сплющивает модель, сквош бывает на бегу и без клипа Land, а на месте с клипом играет Land")]
    public float LandSquashMinHeight = 0.2f;
    /// <summary>
    /// Worked by these rules: a fall of 1.2 m squashes by (1.2 − 0.2) × 0.12 = 0.12 of height. A 5
    /// m fall gives 4.8 × 0.12 = 0.576, which the LandSquashMax ceiling cuts to 0.5.
    /// </summary>
    [Tooltip("доля роста, на которую сплющивает каждый метр падения выше LandSquashMinHeight, площадь бумаги сохраняется, землю игра видит за 0.45 м до касания, так что обычный прыжок считается падением примерно в 1.2 м")]
    public float LandSquashPerMeter = 0.12f;
    /// <summary>
    /// Range only bounds the inspector slider. Values set from code or by editing the asset file
    /// are not clamped by it.
    /// </summary>
    [Range(0.0f, 0.8f)]
    [Tooltip("потолок сквоша приземления в долях роста")]
    public float LandSquashMax = 0.5f;
    /// <summary>
    /// At 3 Hz one undamped swing of the spring lasts about 0.33 s. Damping stretches this out.
    /// </summary>
    [Tooltip("частота пружины сквоша в герцах, больше быстрее отпружинивает")]
    public float LandSquashFrequency = 3.0f;
    [Range(0.05f, 1.0f)]
    [Tooltip("затухание пружины сквоша, меньше 1 даёт вытягивание вверх после сплющивания")]
    public float LandSquashDamping = 0.45f;

    #endregion

    #region Пинок

    /// <summary>
    /// Because paper area is kept, a stretch of 0.3 makes the model 1.3 times as tall and about 1 /
    /// 1.3 ≈ 0.77 as wide.
    /// </summary>
    [Header("Kick")]
    [Range(0.0f, 0.8f)]
    [Tooltip("доля роста, на которую пинок пружиной вытягивает модель вверх поверх клипа Kick, ширина сужается так, что площадь бумаги сохраняется, 0 без растяжки")]
    public float KickStretch = 0.3f;
    [Tooltip("частота пружины растяжки пинка в герцах, больше быстрее отпружинивает, 3 как у сквоша приземления")]
    public float KickStretchFrequency = 3.0f;
    [Range(0.05f, 1.0f)]
    [Tooltip("затухание пружины растяжки, меньше 1 даёт сплющивание после растяжки")]
    public float KickStretchDamping = 0.45f;

    #endregion

    #region Шприц

    [Header("Heal Syringe")]
    [Tooltip("не показывать шприц хила на модели, включённая галочка посреди хила выдёргивает его как в конце хила")]
    public bool HideHealSyringe;
    [Tooltip("меш шприца первого лица из FP_WPN_Heal.fbx с пивотом на кончике иглы, игла смотрит по +Z, лицо карточки по +X, запечён один раз, после правки шприца первого лица его надо запечь заново")]
    public Mesh SyringeMesh;
    [Tooltip("материалы шприца первого лица по сабмешам меша выше")]
    public Material[] SyringeMaterials;
    [Tooltip("размер шприца, 1 как у шприца первого лица")]
    public float SyringeScale = 0.8f;
    /// <summary>
    /// The chest point is measured along the same body bone as FlipPivotHeight but lower, 0.55 m
    /// against 0.8 m.
    /// </summary>
    [Tooltip("метры вдоль кости body от её основания до точки укола в грудь, как у FlipPivotHeight")]
    public float SyringeChestHeight = 0.55f;
    [Tooltip("куда торчит шприц из груди в осях тела: z вперёд, y вверх, x вправо, игла смотрит обратно в грудь, лицо карточки поворачивается к камере вокруг иглы; камера обычно сзади, так что вбок влево (рука с пушкой справа) его видно из-за силуэта, вперёд его закрывает тело")]
    public Vector3 SyringeDirection = new Vector3(-1.0f, 0.6f, 0.3f);
    [Tooltip("метры от груди, откуда шприц вылетает, вырастая из нуля")]
    public float SyringeFlyDistance = 0.8f;
    [Tooltip("секунды полёта до укола, unscaled как руки первого лица, укол первого лица (Inject) длится 0.75 с")]
    public float SyringeFlyTime = 0.25f;
    [Tooltip("метры, на которые игла после укола пружиной уходит глубже и возвращается")]
    public float SyringeStabDepth = 0.06f;
    [Range(0.0f, 0.5f)]
    [Tooltip("доля роста, на которую тело сплющивается пружиной сквоша приземления в момент укола, 0 без реакции")]
    public float SyringeFlinch = 0.12f;
    [Tooltip("доля размера, на которую шприц пульсирует пока лечит")]
    public float SyringePulse = 0.08f;
    [Tooltip("секунды одного удара пульса, 1 как круг FusingLoop первого лица")]
    public float SyringePulsePeriod = 1.0f;
    [Tooltip("секунды, за которые шприц выдёргивается и сжимается в ноль, Unenject первого лица длится 0.5 с")]
    public float SyringeOutTime = 0.4f;

    #endregion

    #region Сальто при прыжке

    /// <summary>
    /// At 0.35 roughly one double jump in three turns into a flip. JumpFlipChance below plays the
    /// same role for ground jumps.
    /// </summary>
    [Header("Jump Flip")]
    [Range(0.0f, 1.0f)]
    [Tooltip("шанс сальто в воздухе на двойном прыжке, 0 никогда, 1 всегда")]
    public float FlipChance = 0.35f;
    [Range(0.0f, 1.0f)]
    [Tooltip("шанс сальто на обычном прыжке с земли, 0 никогда, 1 всегда")]
    public float JumpFlipChance = 0.35f;
    /// <summary>
    /// 0.4 s per full turn is 900 degrees per second.
    /// </summary>
    [Tooltip("секунды одного оборота")]
    public float FlipTime = 0.4f;
    [Tooltip("метры вдоль кости body от её основания до точки вращения, середина тела, точка каждый кадр идёт за телом из клипа, ось вращения в осях тела")]
    public float FlipPivotHeight = 0.8f;
    [Tooltip("медленнее этой скорости в м/с сальто идёт вперёд, быстрее крутится по направлению полёта вперёд, назад или вбок, на диагонали случайно одна из двух ближайших сторон")]
    public float FlipMinSpeed = 1.0f;
    [Tooltip("секунды за которые сальто докручивается если персонаж приземлился раньше")]
    public float FlipLandTime = 0.1f;
    [Tooltip("градусы наклона тела от вертикали после которых рука перестаёт целиться до конца оборота")]
    public float FlipAimAngle = 45.0f;

    #endregion

    #region Прицел

    [Header("Aim")]
    [Tooltip("секунды после выстрела, зажатой стрельбы или движения пока рука с пушкой целится в прицел, потом она плавно уходит в позу Idle, в движении рука целится всегда")]
    public float AimHoldTime = 4.0f;
    /// <summary>
    /// At 0.5 a target 40 degrees away from the Idle direction turns the gun hand 20 degrees.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [Tooltip("доля поворота руки с пушкой от позы Idle к прицелу, 1 ствол точно в прицел и в акимбо обе пушки сходятся в одну точку")]
    public float AimAmount = 0.5f;
    [Tooltip("метры, на которые в акимбо рука с пушкой отходит вбок от тела, когда камера над плечом второй руки, чтобы её пушку было видно из-за персонажа, вторая рука не сдвигается, 0 без сдвига")]
    public float AkimboFarHandOffset = 0.3f;
    /// <summary>
    /// A 0.08 s raise against a 0.45 s lowering makes the hand snap up into aim and drift back to
    /// Idle slowly.
    /// </summary>
    [Tooltip("секунды подъёма руки в прицел")]
    public float AimRaiseTime = 0.08f;
    [Tooltip("секунды опускания руки обратно в позу Idle")]
    public float AimLowerTime = 0.45f;
    /// <summary>
    /// Together with AimFadeYaw: aiming is full up to 70 degrees of yaw, it fades between 70 and 95
    /// degrees, and beyond 95 degrees the hand is fully back in Idle.
    /// </summary>
    [Tooltip("рука целится пока прицел не дальше этого угла в сторону от груди")]
    public float AimMaxYaw = 70f;
    [Tooltip("за пределом ещё столько градусов рука плавно возвращается в позу Idle")]
    public float AimFadeYaw = 25f;
    [Tooltip("градусы на которые рука поднимает ствол вверх")]
    public float AimMaxPitchUp = 70f;
    [Tooltip("градусы на которые рука опускает ствол вниз")]
    public float AimMaxPitchDown = 60f;
    [Tooltip("метры от кисти назад по стволу до точки вокруг которой кисть поворачивается как от плеча")]
    public float AimPivotBack = 0.4f;
    [Tooltip("метры на которые рука вытягивается вперёд по стволу пока целится, чтобы отдаче было куда отходить")]
    public float AimReach = 0.12f;
    [Tooltip("если точка прицела ближе к кисти рука целится вдоль луча камеры")]
    public float AimMinDistance = 1f;

    /// <summary>
    /// At 0.5 a target 60 degrees to the side turns the head 30 degrees.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [Tooltip("доля угла до прицела на которую поворачивается голова пока рука целится")]
    public float HeadAimWeight = 0.5f;
    public float HeadMaxYaw = 40.0f;
    public float HeadMaxPitch = 30.0f;

    #endregion

    #region Успокоение руки

    /// <summary>
    /// With the defaults the hand is fully calm about 5.8 s after the last shot, which is 5 s of
    /// CalmDelay plus 0.8 s of CalmInTime.
    /// </summary>
    [Header("Calm")]
    [Tooltip("секунды стоя на месте без выстрелов после которых рука с пушкой плавно уходит в <Поза>_Idle_Calm, в движении calm не бывает, у позы без этого клипа рука остаётся в Idle")]
    public float CalmDelay = 5f;
    [Tooltip("секунды перехода руки из Idle в calm")]
    public float CalmInTime = 0.8f;
    [Tooltip("секунды возврата руки из calm при выстреле")]
    public float CalmOutTime = 0.1f;

    [Header("Spin")]
    [Tooltip("обороты рук с пушкой при каждой смене пушки в третьем лице, сальто вперёд вокруг кисти со звуком спина, в третьем лице любой спин ровный со скоростью Speed из PPRHD_EmoteSpinConfig без разгона, торможения и заноса, в первом лице смена как была, 0 без спина")]
    public int EquipSpinTurns = 1;

    #endregion

    #region Отдача

    /// <summary>
    /// FloatRange is a min and max pair. This default lets each shot throw the barrel between 56
    /// and 80 degrees.
    /// </summary>
    [Header("Recoil")]
    [Tooltip("градусы на которые выстрел подбрасывает ствол вверх, каждый раз случайно между двумя числами")]
    public FloatRange RecoilPitch = new FloatRange(56.0f, 80.0f);
    [Tooltip("метры на которые выстрел отводит кисть назад к телу")]
    public FloatRange RecoilBack = new FloatRange(0.2f, 0.32f);
    [Tooltip("частота пружины отдачи в герцах, больше быстрее возврат")]
    public float RecoilFrequency = 5.0f;
    [Range(0.05f, 1.0f)]
    [Tooltip("затухание пружины, меньше 1 даёт небольшой перехлёст за позу")]
    public float RecoilDamping = 0.45f;
    /// <summary>
    /// With the default range, rapid fire can build to at most 1.25 × 80 = 100 degrees of barrel
    /// pitch.
    /// </summary>
    [Tooltip("потолок отдачи от частых выстрелов в долях от максимума одного")]
    public float RecoilMaxStack = 1.25f;
    [Tooltip("градусы на которые выстрел откидывает всё тело назад вокруг ног, 0 без отдачи тела")]
    public float BodyRecoilPitch = 12.0f;
    [Tooltip("градусы на которые выстрел разворачивает тело плечом с выстрелившим стволом назад, залп двух стволов не разворачивает")]
    public float BodyRecoilTwist = 16.0f;
    [Tooltip("частота пружины отдачи тела в герцах, общая для всех поз")]
    public float BodyRecoilFrequency = 3.0f;
    [Range(0.05f, 1.0f)]
    [Tooltip("затухание пружины отдачи тела, меньше 1 даёт качок вперёд после откида")]
    public float BodyRecoilDamping = 0.5f;
    /// <summary>
    /// Read through GetRecoil, which returns the first non-null row for a pose. A second row for
    /// the same pose is never reached.
    /// </summary>
    [Tooltip("своя отдача позы вместо чисел выше, позы без строки берут числа выше, потолок от частых выстрелов и пружина тела общие")]
    public List<PoseRecoil> PoseRecoils = new List<PoseRecoil>();
    [Tooltip("метры вперёд от середины тела, ближе которых прицел и отдача не заводят ни один угол меша пистолета, поза из клипа может стоять и ближе")]
    public float GunClearance = 0.15f;

    #endregion

    #region Пол под пушкой

    [Header("Gun Floor")]
    [Tooltip("пушка в третьем лице не уходит в пол под ней: ствол поднимается к полу не дальше горизонтали, остальное добирает подъём руки, стрельба всё равно идёт из глаз в прицел")]
    public bool KeepGunsAboveFloor = true;
    [Tooltip("метры над полом, ближе которых ни один угол меша пушки не опускается")]
    public float GunFloorClearance = 0.03f;

    #endregion

    #region Выстрелы

    [Header("Shot Clips")]
    [Tooltip("секунды перехода в клип выстрела, начатый заново поверх недоигранного, и выхода из его последнего кадра, если клип кончается не в позе первого")]
    public float ShotBlendTime = 0.08f;
    /// <summary>
    /// Looked up by GetShotClip on the weapon and action pair. Only the first row for a pair is
    /// used.
    /// </summary>
    [Tooltip("клипы <Оружие>_Shot, <Оружие>_AltShot, Pencil_Draw и Pencil_Eraze из TP_Char.blend, Draw на каждое рисование карандашом и способностью, Eraze по кругу пока держат стёрку и доигрывает круг после, на время способностей карандаша модель берёт позу Pencil, на каждый выстрел или альт-огонь этого оружия модель поверх прицела, позы Idle и отдачи добавляет то, как каждая кость сдвинулась от первого кадра клипа: пушка от прицеленной, вторая рука вдоль пушки, тело и голова поверх Idle или Walk, в акимбо пушка с выстрелом, а тело зеркально для левой, залп двигает тело один раз, огнемёт клип не играет, клип идёт в unscaled времени вместе с пушкой первого лица, длину и метки слота аддон берёт из её контроллера, заполняет меню DALDELOR/Tools/Bake Third Person Clips и экспорт из блендера")]
    public List<ShotClip> ShotClips = new List<ShotClip>();
    #endregion

    /// <summary>
    /// Searched by GetPoseSet and GetController. A pose with no row makes both return null.
    /// </summary>
    [Header("Animations")]
    public List<PoseSet> Poses = new List<PoseSet>();

    /// <summary>
    /// Read by GetPose. If a weapon is listed twice, the earlier row wins.
    /// </summary>
    [Tooltip("оружие без строки играет позы Melee")]
    public List<WeaponPose> WeaponPoses = new List<WeaponPose>();

    /// <summary>
    /// Serialized with the asset but hidden in the inspector, so only code or tooling fills it.
    /// </summary>
    [HideInInspector]
    public List<EmptyHand> EmptyHands = new List<EmptyHand>();

    [Header("Hand And Body Variants")]
    [Tooltip("меши вариантов рук и тела из TP_Char.blend вроде приклада или брони, заполняет меню DALDELOR/Tools/Bake Third Person Clips и экспорт из блендера")]
    public List<HandVariant> HandVariants = new List<HandVariant>();

    [Tooltip("кости своих рук и тела персонажа у частей с вариантами, заполняет то же меню")]
    public List<HandNative> HandNatives = new List<HandNative>();

    [Tooltip("дула пушек из TP_Char.blend (пустышки TPM_ под костью варианта), в третьем лице на каждую вспышку дула пушки первого лица там играет её копия, заполняет то же меню")]
    public List<Muzzle> Muzzles = new List<Muzzle>();
    [Tooltip("размер копии вспышки дула против вспышки пушки первого лица, масштаб пустышки в блендере ещё множит его для своей пушки")]
    public float MuzzleFlashScale = 6.0f;

    /// <summary>
    /// Shells and ChargeIndicators reuse the Muzzle row type. Its Position, Rotation, Scale and
    /// HandUnit fields describe a point in a variant bone's space, whatever that point is used for.
    /// </summary>
    [Tooltip("точки вылета гильз из TP_Char.blend (пустышки TPS_ под костью варианта), в третьем лице гильзы пушки первого лица вылетают отсюда по стрелке, заполняет то же меню")]
    public List<Muzzle> Shells = new List<Muzzle>();

    [Tooltip("индикатор зарядки рейлгана на лице и обороте его карточки, сюда встаёт копия индикатора пушки первого лица, карточка и индикатор светятся по зарядке как в первом лице, точки посчитаны по окошку на текстуре пушки, Scale это размер индикатора, меню печки их не трогает")]
    public List<Muzzle> ChargeIndicators = new List<Muzzle>();

    /// <summary>
    /// Searched by GetPreviewHands, which matches the preview GameObject by reference.
    /// </summary>
    [Tooltip("рендереры рук и тела каждой модели выбора персонажа по весам костей, заполняет то же меню, модель без строки остаётся без вариантов")]
    public List<PreviewHands> PreviewHandRenderers = new List<PreviewHands>();

    [Tooltip("в вариантах рук с пушками каждый персонаж держит свои руки, здесь можно дать ему руки другой модели, модель без строки держит свои руки, правка работает без печки")]
    public List<CharacterHands> CharacterHandSettings = new List<CharacterHands>();

    /// <summary>
    /// Cached asset reference. _loaded is kept apart from a null check so that a failed load is
    /// cached as well. Once Resources.Load returns null, Instance keeps returning null without
    /// searching again.
    /// </summary>
    private static PPRHD_ThirdPersonConfig _instance;
    private static bool _loaded;

    public static PPRHD_ThirdPersonConfig Instance
    {
        get
        {
            if (!_loaded)
            {
                // Only the first access reaches Resources.Load. Every later call returns the
                // cached reference, even if the asset is added afterwards.
                _instance = Resources.Load<PPRHD_ThirdPersonConfig>(ResourcePath);
                _loaded = true;
            }

            return _instance;
        }
    }

    public PPRHD_ThirdPersonPose GetPose(PPRHD_weapon_type weapon)
    {
        // The search is linear and runs on every call. Its cost grows with the number of rows.
        foreach (WeaponPose pair in WeaponPoses)
        {
            if (pair.Weapon == weapon)
            {
                return pair.Pose;
            }
        }

        // A weapon with no row falls back to Melee, so this method never returns an unlisted pose.
        return PPRHD_ThirdPersonPose.Melee;
    }

    /// <summary>
    /// Returns null when no PoseSet carries the pose. Callers must check before reading holds,
    /// controllers or AimHand.
    /// </summary>
    public PoseSet GetPoseSet(PPRHD_ThirdPersonPose pose)
    {
        foreach (PoseSet set in Poses)
        {
            if (set.Pose == pose)
            {
                return set;
            }
        }

        return null;
    }

    /// <summary>
    /// For a listed pose, smallRig true returns SmallRigController and false returns Controller.
    /// Either field may be unassigned, so null can come from the lookup or from the set itself.
    /// </summary>
    public RuntimeAnimatorController GetController(PPRHD_ThirdPersonPose pose, bool smallRig)
    {
        PoseSet set = GetPoseSet(pose);
        if (set == null)
        {
            return null;
        }

        return smallRig ? set.SmallRigController : set.Controller;
    }

    public PoseRecoil GetRecoil(PPRHD_ThirdPersonPose pose)
    {
        foreach (PoseRecoil recoil in PoseRecoils)
        {
            // Null rows, which a serialized list can hold, are skipped. A null result means the
            // pose has no own row, and the caller decides what to use instead.
            if (recoil != null && recoil.Pose == pose)
            {
                return recoil;
            }
        }

        return null;
    }

    public ShotClip GetShotClip(PPRHD_weapon_type weapon, PPRHD_ThirdPersonAction action)
    {
        foreach (ShotClip shotClip in ShotClips)
        {
            // Weapon and action must both match. A weapon with only a Shot row therefore gives
            // null for AltShot.
            if (shotClip != null && shotClip.Weapon == weapon && shotClip.Action == action)
            {
                return shotClip;
            }
        }

        return null;
    }

    /// <summary>
    /// Кость руки с пушкой для стороны руки
    /// </summary>
    public static string AimHandBone(PPRHD_ThirdPersonAimHand hand)
    {
        // Any value other than Left or Right, such as None, falls through to null rather than a
        // bone name.
        switch (hand)
        {
            case PPRHD_ThirdPersonAimHand.Left:
                return LeftHandBone;
            case PPRHD_ThirdPersonAimHand.Right:
                return RightHandBone;
        }

        return null;
    }

    public static PPRHD_ThirdPersonAimHand OtherHand(PPRHD_ThirdPersonAimHand hand)
    {
        // None and any unknown value map to None. OtherHand applied twice returns its input only
        // for Left and Right.
        switch (hand)
        {
            case PPRHD_ThirdPersonAimHand.Left:
                return PPRHD_ThirdPersonAimHand.Right;
            case PPRHD_ThirdPersonAimHand.Right:
                return PPRHD_ThirdPersonAimHand.Left;
        }

        return PPRHD_ThirdPersonAimHand.None;
    }

    public PreviewHands GetPreviewHands(GameObject preview)
    {
        foreach (PreviewHands entry in PreviewHandRenderers)
        {
            // Matching uses Unity object equality on the reference. A different instance of the
            // same model does not match its row.
            if (entry.Preview == preview)
            {
                return entry;
            }
        }

        return null;
    }

    public CharacterHands GetCharacterHands(GameObject preview)
    {
        foreach (CharacterHands entry in CharacterHandSettings)
        {
            // The first non-null row for the preview wins. Null means the character keeps its own
            // hands.
            if (entry != null && entry.Preview == preview)
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Кость своей руки или тела персонажа под костью клипа, без строки имя кости клипа с суффиксом .native
    /// </summary>
    public string GetNativeBone(string hand)
    {
        // Example: with no row for hand.R the result is hand.R.native. A row whose Hand is hand.R
        // returns that row's Bone unchanged.
        foreach (HandNative native in HandNatives)
        {
            if (native.Hand == hand)
            {
                return native.Bone;
            }
        }

        return hand + NativeSuffix;
    }

    #region Классы

    /// <summary>
    /// Serializable lets Unity store these rows inside the Poses list of the asset. The nested row
    /// classes below carry it for the same reason.
    /// </summary>
    [Serializable]
    public class PoseSet
    {
        public PPRHD_ThirdPersonPose Pose;
        [Tooltip("контроллер игрока для моделей в масштабе 1 только из клипов TP_Char.blend, печётся при экспорте из блендера и меню DALDELOR/Tools/Bake Third Person Clips")]
        public RuntimeAnimatorController Controller;
        /// <summary>
        /// Clip bone positions are multiplied by 0.01 for this controller. A 0.3 offset becomes
        /// 0.003, and the rig's scale of 100 brings it back to 0.3 in the world.
        /// </summary>
        [Tooltip("тот же контроллер с позициями костей x0.01 для моделей со скелетом в масштабе 100, Jeb Golden Ghost")]
        public RuntimeAnimatorController SmallRigController;
        [Tooltip("рука с пушкой, она всегда играет руку из <Поза>_Idle, после выстрела целится в прицел, а без выстрелов уходит в <Поза>_Idle_Calm, тело на выстреле дальше стоит или идёт, в акимбо вторая рука её зеркало, сторона как персонаж видит сам со спины, в прицел смотрит длинная ось модели пушки на руке в Idle (объекты варианта кроме копий руки TPV_), без пушки ось кисти, руки пекутся тем же меню")]
        public PPRHD_ThirdPersonAimHand AimHand;
        [Tooltip("вторая рука тоже держит пушку, она стоит на ней как в <Поза>_Idle и <Поза>_Idle_Calm и ходит за рукой с пушкой в прицел, отдачу и calm, в акимбо её заменяет зеркало, руки пекутся тем же меню")]
        public bool SupportHand;

        public bool HasAimPose;

        /// <summary>
        /// Idle and Calm holds for the gun hand, followed by the matching pair for the support
        /// hand. Each is sampled through HandHold.Wrap and Evaluate.
        /// </summary>
        public HandHold IdleHold = new HandHold();
        public HandHold CalmHold = new HandHold();

        public HandHold SupportIdleHold = new HandHold();
        public HandHold SupportCalmHold = new HandHold();

        /// <summary>
        /// Defaults to Vector3.forward, the +Z axis.
        /// </summary>
        public Vector3 AimAxis = Vector3.forward;
    }

    /// <summary>
    /// Stores a baked local position and rotation as seven curves, one per component, plus scale
    /// curves per part. Wrap turns a running time into a looping clip time, and Evaluate samples
    /// the pose at that time.
    /// </summary>
    [Serializable]
    public class HandHold
    {
        /// <summary>
        /// Clip length in seconds. Within this class only Wrap reads it.
        /// </summary>
        public float Length;
        public AnimationCurve PositionX;
        public AnimationCurve PositionY;
        public AnimationCurve PositionZ;
        public AnimationCurve RotationX;
        public AnimationCurve RotationY;
        public AnimationCurve RotationZ;
        public AnimationCurve RotationW;
        /// <summary>
        /// Части руки клипа, своя кривая масштаба у каждой
        /// </summary>
        public List<HoldPart> Parts = new List<HoldPart>();

        /// <summary>
        /// Only the W rotation curve is checked. A hold with W keys counts as valid even when its
        /// other curves are empty, and those then read as 0 through Value.
        /// </summary>
        public bool IsValid => RotationW != null && RotationW.length > 0;

        public float Wrap(float time)
        {
            // Written as !(Length > 0f) so that zero, negative and NaN lengths all return 0
            // instead of reaching Mathf.Repeat.
            if (!(Length > 0f))
            {
                return 0f;
            }

            // Mathf.Repeat loops time into [0, Length). With Length 1.5, a time of 4 gives 1.0,
            // and so does a time of −0.5.
            return Mathf.Repeat(time, Length);
        }

        public void Evaluate(float time, out Vector3 position, out Quaternion rotation)
        {
            // A missing or empty position curve yields 0 on that axis, leaving the bone at its
            // parent's origin there.
            position = new Vector3(
                Value(PositionX, time, 0f),
                Value(PositionY, time, 0f),
                Value(PositionZ, time, 0f));
            // Components are interpolated separately, so the sampled quaternion is generally not
            // unit length. Halfway between identity (0,0,0,1) and 90 degrees about Y
            // (0,0.707,0,0.707) gives (0,0.354,0,0.854), whose length is about 0.924, and
            // normalizing restores a real rotation. The W fallback of 1 makes a hold with no
            // rotation keys come out as identity.
            rotation = Quaternion.Normalize(new Quaternion(
                Value(RotationX, time, 0f),
                Value(RotationY, time, 0f),
                Value(RotationZ, time, 0f),
                Value(RotationW, time, 1f)));
        }

        /// <summary>
        /// Shared by HandHold, HoldPart and ShotBone so that every missing curve resolves the same
        /// way. A null curve or one with zero keys returns the given fallback instead of being
        /// evaluated.
        /// </summary>
        public static float Value(AnimationCurve curve, float time, float fallback)
        {
            if (curve == null || curve.length <= 0)
            {
                return fallback;
            }

            return curve.Evaluate(time);
        }
    }

    /// <summary>
    /// Scale of one part of the clip hand. Missing axes default to 1, so a part with no scale keys
    /// stays at full size.
    /// </summary>
    [Serializable]
    public class HoldPart
    {
        public string Bone;
        public AnimationCurve ScaleX;
        public AnimationCurve ScaleY;
        public AnimationCurve ScaleZ;

        public Vector3 Evaluate(float time)
        {
            return new Vector3(
                HandHold.Value(ScaleX, time, 1f),
                HandHold.Value(ScaleY, time, 1f),
                HandHold.Value(ScaleZ, time, 1f));
        }
    }

    [Serializable]
    public class EmptyHand
    {
        public string Bone;
        public HandHold Hold = new HandHold();
    }

    /// <summary>
    /// Своя отдача позы вместо общих чисел настроек
    /// </summary>
    [Serializable]
    public class PoseRecoil
    {
        /// <summary>
        /// Key that GetRecoil matches.
        /// </summary>
        public PPRHD_ThirdPersonPose Pose;

        [Tooltip("градусы на которые выстрел подбрасывает ствол вверх, каждый раз случайно между двумя числами")]
        public FloatRange Pitch = new FloatRange(56f, 80f);
        [Tooltip("метры на которые выстрел отводит кисть назад к телу")]
        public FloatRange Back = new FloatRange(0.2f, 0.32f);
        [Tooltip("частота пружины отдачи в герцах, больше быстрее возврат")]
        public float Frequency = 5.0f;
        [Range(0.05f, 1.0f)]
        [Tooltip("затухание пружины, меньше 1 даёт небольшой перехлёст за позу")]
        public float Damping = 0.45f;
        [Tooltip("градусы на которые выстрел откидывает всё тело назад вокруг ног")]
        public float BodyPitch = 12.0f;
        [Tooltip("градусы на которые выстрел разворачивает тело плечом с выстрелившим стволом назад")]
        public float BodyTwist = 16.0f;
    }

    /// <summary>
    /// Запечённый клип выстрела, альт-огня или карандаша для оружия
    /// </summary>
    [Serializable]
    public class ShotClip
    {
        /// <summary>
        /// Weapon and Action together form the key used by GetShotClip.
        /// </summary>
        public PPRHD_weapon_type Weapon;
        [Tooltip("Shot на выстрел, AltShot на альт-огонь, Draw на рисование карандашом, Eraze по кругу пока стирает, Hit на удар заточки")]
        public PPRHD_ThirdPersonAction Action;
        [Tooltip("секунды клипа, он идёт в unscaled времени как пушки первого лица, бафф скорости стрельбы ускоряет его так же")]
        public float Length;
        [Tooltip("клип ведёт весь скелет сам как Kick: прицел, держание руки, вторая рука, отдача руки и поворот тела к ходьбе на это время выключены, клип печётся состоянием в контроллер позы и играет в игровом времени, после правки галки нужен Bake Third Person Clips, Eraze так не играет, без галки клип ложится поверх прицела")]
        public bool FullBody;
        public List<ShotBone> Bones = new List<ShotBone>();
    }

    /// <summary>
    /// Кость клипа выстрела: кривые её позы и масштаба и опорная поза
    /// </summary>
    [Serializable]
    public class ShotBone
    {
        /// <summary>
        /// Pose holds the bone's baked position and rotation curves. The scale curves sit directly
        /// on this class and are read by EvaluateScale.
        /// </summary>
        public string Bone;
        public HandHold Pose = new HandHold();
        /// <summary>
        /// Reference values default to identity rotation and unit scale, so an unfilled reference
        /// leaves the bone neutral.
        /// </summary>
        public Quaternion ReferenceRotation = Quaternion.identity;
        public Vector3 ReferenceScale = Vector3.one;
        public AnimationCurve ScaleX;
        public AnimationCurve ScaleY;
        public AnimationCurve ScaleZ;
        public bool HasReference;
        public Vector3 ReferencePosition;

        /// <summary>
        /// Uses the same per-axis fallback of 1 as HoldPart.Evaluate, so bones with no scale keys
        /// keep full size.
        /// </summary>
        public Vector3 EvaluateScale(float time)
        {
            return new Vector3(
                HandHold.Value(ScaleX, time, 1f),
                HandHold.Value(ScaleY, time, 1f),
                HandHold.Value(ScaleZ, time, 1f));
        }
    }

    [Serializable]
    public class WeaponPose
    {
        public PPRHD_weapon_type Weapon;
        public PPRHD_ThirdPersonPose Pose;
    }

    /// <summary>
    /// Меш объекта варианта под костью персонажа из TP_Char.blend
    /// </summary>
    [Serializable]
    public class HandVariant
    {
        [Tooltip("кость персонажа под которую встаёт вариант, hand.R, hand.L или body")]
        public string Hand;
        [Tooltip("кость варианта из TP_Char.blend, клипы держат её масштаб 1 пока вариант виден и 0 пока скрыт")]
        public string Bone;
        [Tooltip("меш объекта варианта в пространстве его кости")]
        public Mesh Mesh;
        public Material[] Materials;
        [Tooltip("копия своей руки TP_Char (объект TPV_), в игре вместо неё встаёт рука самого персонажа или того, чьи руки он берёт в CharacterHands, меш остаётся персонажам без своей руки")]
        public bool HandCopy;
        [Tooltip("где копия руки стоит против своей руки TP_Char в пространстве кости варианта, так же встаёт рука персонажа")]
        public Vector3 HandCopyPosition;
        [Tooltip("масштаб кости руки или тела к корню модели в TP_Char.fbx, по нему меш подгоняется под персонажа со скелетом в масштабе 100")]
        public float HandUnit = 1;
        /// <summary>
        /// Pairs with HandCopyPosition. Identity by default means the copy keeps the orientation of
        /// the variant bone.
        /// </summary>
        public Quaternion HandCopyRotation = Quaternion.identity;
    }

    /// <summary>
    /// Меш руки или тела модели, запечённый в пространство кости руки
    /// </summary>
    [Serializable]
    public class HandMesh
    {
        public string Hand;
        public Mesh Mesh;
        public Material[] Materials;
        public float HandUnit = 1f;
    }

    /// <summary>
    /// Руки другой модели, которые персонаж носит вместо своих
    /// </summary>
    [Serializable]
    public class CharacterHands
    {
        [Tooltip("модель выбора персонажа, у Classic это CharacterProfi")]
        public GameObject Preview;
        [Tooltip("модель выбора персонажа, чьи руки персонаж носит вместо своих везде, и без пушки, и в вариантах рук с пушками, руки которой нет у той модели остаётся своей, пусто свои руки персонажа")]
        public GameObject HandsFrom;
        /// <summary>
        /// FormerlySerializedAs lets values stored under the name HideLeftHandEmpty load into this
        /// field. Without it, such assets would read false here.
        /// </summary>
        [Tooltip("левая рука персонажа, как он видит сам со спины, видна только на пушках с двойным хватом (SupportHand у позы), без оружия и с одноручной пушкой её нет, в акимбо на её месте как обычно зеркальная рука с пушкой")]
        [FormerlySerializedAs("HideLeftHandEmpty")]
        public bool LeftHandOnlyTwoHanded;
    }

    /// <summary>
    /// Дуло пушки из TP_Char.blend, где в третьем лице играет копия вспышки с первого лица, и точка вылета гильзы, в своём варианте руки в пространстве её кости
    /// </summary>
    [Serializable]
    public class Muzzle
    {
        [Tooltip("кость персонажа с вариантом, hand.R или hand.L")]
        public string Hand;
        [Tooltip("кость варианта из TP_Char.blend, вспышка играет у дула того варианта, что сейчас виден в руке")]
        public string Bone;
        [Tooltip("точка дула в пространстве кости варианта, вперёд по z вверх по y как стрелка пустышки TPM_ в блендере")]
        public Vector3 Position;
        /// <summary>
        /// Identity by default, which gives the same orientation as the variant bone's space.
        /// </summary>
        public Quaternion Rotation = Quaternion.identity;
        [Tooltip("масштаб пустышки в блендере, множит размер вспышки этой пушки")]
        public float Scale = 1f;
        [Tooltip("масштаб кости руки к корню модели в TP_Char.fbx как у меша варианта")]
        public float HandUnit = 1f;
    }

    /// <summary>
    /// Кости своих рук и тела персонажа под костями из клипов TP_Char.blend
    /// </summary>
    [Serializable]
    public class HandNative
    {
        /// <summary>
        /// Compared with the hand argument of GetNativeBone. The first matching row wins.
        /// </summary>
        public string Hand;
        [Tooltip("кость своей руки или тела персонажа, пока клип держит её масштаб 0 эти рендереры персонажа спрятаны")]
        public string Bone;
    }

    /// <summary>
    /// Рендереры рук и тела модели выбора персонажа
    /// </summary>
    [Serializable]
    public class PreviewHands
    {
        /// <summary>
        /// Key compared by reference in GetPreviewHands.
        /// </summary>
        public GameObject Preview;
        [Tooltip("пути от аниматора модели к рендерерам правой руки, их прячет вариант правой руки")]
        public string[] RightHand;
        [Tooltip("пути от аниматора модели к рендерерам левой руки, их прячет вариант левой руки")]
        public string[] LeftHand;
        [Tooltip("пути от аниматора модели к рендерерам тела, их прячет вариант тела, голова и руки остаются")]
        public string[] Body;
        /// <summary>
        /// Each entry carries its own Hand name and HandUnit, so meshes for the right hand, left
        /// hand and body can sit side by side in one list.
        /// </summary>
        [Tooltip("руки модели запечённые в пространство кости руки, они встают в варианты на место копий руки TP_Char")]
        public List<HandMesh> HandMeshes = new List<HandMesh>();
    }

    #endregion
}

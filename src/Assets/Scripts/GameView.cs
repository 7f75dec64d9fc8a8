/*
 * Runs one level of a side-scrolling bird game. It loads a level prefab and moves the camera,
 * background, bird, eggs and perfect markers together at one shared velocity, and each tap turns
 * into an egg that lifts the bird. In the Start step, Update sweeps eggs once a second, counts
 * down invincibility, draws the progress bar and clamps speeds every frame, and that clamp is also
 * where death is detected. Win and fail both set step End and freeze motion, then pop a result
 * dialog after a delay; the fail dialog's callback can revive the bird at a position found by the
 * level. Steps go TapToStart → Start → End, and pausing only sets stopped, which makes Update
 * return early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class GameView : MonoBehaviour
{
    public GameObject tapToStart;
    public GameObject tapToStartButton;
    public GameObject logo;
    public GameObject topUI;
    public GameObject diamondView;
    public Text startLevelText; // 左边的关卡
    public Text endLevelText; // 右边的关卡
    public Image audioImage;
    public Image vibrateImage;
    public Image levelProgress;
    public Animator canvasAnimator;
    public List<GameObject> energyList = new List<GameObject>();
    public GameObject fps;
    public GameObject successEffect;
    public GameObject birdProgress; // 鸟头像
    /// <summary>
    /// Horizontal speeds. NormalSpeed is used below level 20 or with no perfects, Normal1Speed and
    /// Normal2Speed after one or two perfects, and AcceSpeed while invincible; bullets fly at three
    /// times AcceSpeed.
    /// </summary>
    private Vector2 NormalSpeed = new Vector2(5, 0);
    private Vector2 Normal1Speed = new Vector2(5.3f, 0);
    private Vector2 Normal2Speed = new Vector2(5.6f, 0);
    private Vector2 AcceSpeed = new Vector2(6, 0);
    private GameStep gameStep;
    public GameObject levelContainer;
    public Rigidbody2D mCameraBody;
    public Rigidbody2D background;
    private GameObject levelObject;
    private Rigidbody2D birdRigidBody;
    private GameObject bird;
    private GameObject success;
    public GameObject energyNode;
    public GameObject keyContainer;
    public List<GameObject> keyList = new List<GameObject>();
    public GameObject ndDangerWarn;
    public GameObject startTips; // 开始提示
    private LevelConfig config;
    /// <summary>
    /// The elapsedTime value at the last once-per-second egg sweep; each sweep also resets
    /// eggDropCount.
    /// </summary>
    private float lastCheckTime = 0;
    private List<Rigidbody2D> eggList = new List<Rigidbody2D>();
    /// <summary>
    /// Seconds of invincibility left. It is decremented every Start frame and goes negative once
    /// expired, so any value above zero means invincible.
    /// </summary>
    private float invincibleTime = 0;
    /// <summary>
    /// Divisor for the bird's invincibility progress bar; OnInvincible sets it to 5.
    /// </summary>
    private float totalInvincibleTime = 10;
    private bool stopped = false;
    private List<GameObject> perfectList = new List<GameObject>();
    private int startGridCount = 0; // 进入游戏的时候grid的数量
    private float lastPlayTime = 0;
    private bool showedHandGuide;
    /// <summary>
    /// Perfect ids already counted. Entries are only ever set to true here, so each id can add to
    /// perfectCount at most once per scene.
    /// </summary>
    private Dictionary<int, bool> perfectTriggerMap = new Dictionary<int, bool>();
    private int index = 1;
    /// <summary>
    /// Only advances during the Start step, so time spent paused or waiting to start does not count
    /// toward the tap and egg timers.
    /// </summary>
    private float elapsedTime = 0;
    private Vector2 startBirdPosition;
    private float lastGenerateTime = 0;
    private GameObject eggPrefab;
    /// <summary>
    /// Perfects collected toward invincibility, 0 to 2 between resets; the third one resets it to
    /// 0.
    /// </summary>
    private int perfectCount = 0;
    /// <summary>
    /// Measured in invincibleTime units, which count down, so the bullet cooldown compares this
    /// value against a shrinking clock.
    /// </summary>
    private float lastGenerateBulletTime = 0;
    private bool isFinished = false;
    /// <summary>
    /// Picks the egg drop sound, from 1 up to a cap of 5, and restarts each second.
    /// </summary>
    private int eggDropCount = 0;
    private float progressWidth = 0;
    private bool stopInvincible = false;
    /// <summary>
    /// Camera position minus success effect position captured in InitView, used again by DelayWin.
    /// </summary>
    private Vector3 successAndCameraOffset = Vector3.zero;
    private LevelComponent levelComponent;
    /// <summary>
    /// Bird position at level load, the zero point for the progress bar.
    /// </summary>
    private Vector2 birdStartPosition;
    private float totalDistance = 0;
    /// <summary>
    /// The pending hide timer for the danger warning, kept so a new warning can cancel it.
    /// </summary>
    private Sequence lastSequence;
    void Start()
    {
        // Each listener added here is removed in OnDestroy, so the two sets must stay paired.
        TTEventDispatcher.Instance.AddEventListener("GameHide", OnGameHide);
        TTEventDispatcher.Instance.AddEventListener("UpdateDiamonds", OnUpdateDiamonds);
        TTEventDispatcher.Instance.AddEventListener("ShowDangerWarn", OnShowDangerWarn); // 显示危险信息
        GameMan.Instance.InitGameView(this);
        config = GameMan.Instance.GetLevelConfig();
        if (Utils.Instance.IsNotchScreen()) {
            RectTransform rc = topUI.GetComponent<RectTransform>();
            // Notch screens push the top UI down by 70 units.
            rc.anchoredPosition = new Vector2(rc.anchoredPosition.x,rc.anchoredPosition.y - 70);
        }
        
        // Init loads the level and the bird, so it must run before GameMan is told the game
        // started.
        Init();
        GameMan.Instance.OnGameStart();
        AdsManager.Instance.ShowBannerAd("bottom");
    }

    // Update is called once per frame
    void Update()
    {
        if (stopped) {
            return;
        }
        
        // TapToStart does nothing here and waits for OnTapToStart; only Start, Revive and End have
        // work.
        switch (gameStep) {
            case GameStep.Start:
                elapsedTime += Time.deltaTime;
                // Once per elapsed second the egg sound counter restarts and eggs that fell below
                // y 0 are culled.
                if (elapsedTime - lastCheckTime > 1) {
                    lastCheckTime = elapsedTime;
                    eggDropCount = 0;
                    UpdateEgg();
                }
                UpdateInvincible();
                UpdateLevelProgress();
                // CheckGameOver can switch the step to End within this same frame.
                CheckGameOver();
                // While a dialog is open the level keeps scrolling but touches are ignored.
                if (HasTopUI()) {
                    return;
                }
                // TapScreen is called every frame a finger is down; its 0.17 s throttle is what
                // limits a held finger.
                if (Input.touchCount > 0) {
                    TapScreen();
                }
                break;
            case GameStep.Revive:
                // Revive leaves right away for PreStart; PreStart falls to the default case here.
                SetGameStep(GameStep.PreStart);
                break;
            case GameStep.End:
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // Escape in the End step goes back to MergeScene.
                    SceneManager.LoadScene("MergeScene");
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Undoes Start's registrations and clears the shared managers, so the next scene does not
    /// inherit this level's listeners or dialogs.
    /// </summary>
    private void OnDestroy() {
        TTEventDispatcher.Instance.RemoveEventListener("ShowDangerWarn", OnShowDangerWarn);
        TTEventDispatcher.Instance.RemoveEventListener("UpdateDiamonds", OnUpdateDiamonds);
        TTEventDispatcher.Instance.RemoveEventListener("GameHide", OnGameHide);
        GameMan.Instance.InitGameView(null);
        GameMan.Instance.ClearMoveMap();
        AudioPlayer.Instance.ClearAll();
        DialogManager.Instance.CloseAll();
        System.GC.Collect();
    }

    void OnGameHide(TTEvent e) {
        if (gameStep == GameStep.Start) {
            TryShowPause();
        }
    }

    /// <summary>
    /// Shows the first count key icons; with count 2 and three icons, icons 0 and 1 are on and icon
    /// 2 is off.
    /// </summary>
    void UpdateKey() {
        int count = UnitySingleton<PlayerMan>.Instance.player.currentKeyCount;
        for (int i = 0; i < keyList.Count; i++) {
            keyList[i].SetActive(count > i);
        }
    }

    void OnUpdateDiamonds(TTEvent e) {
        RefreshSkinReminder();
    }

    /// <summary>
    /// Moves the warning to the screen height of the given world point, keeping its own x. Killing
    /// the previous sequence stops an older hide callback from hiding this newer warning early, so
    /// repeated warnings extend the 1 s display.
    /// </summary>
    void OnShowDangerWarn(TTEvent e) {
        FlyerDangerInfo info = (FlyerDangerInfo)e.data;
        Vector3 pos = mCameraBody.gameObject.GetComponent<Camera>().WorldToScreenPoint(info.worldPosition);
        var oldPos = ndDangerWarn.transform.position;
        ndDangerWarn.transform.position = new Vector3(oldPos.x, pos.y, oldPos.z);
        if (lastSequence != null) {
            lastSequence.Kill();
        }
        ndDangerWarn.SetActive(true);
        lastSequence = DOTween.Sequence().AppendInterval(1).AppendCallback(() => {
            ndDangerWarn.SetActive(false);
        });
    }

    void RefreshSkinReminder() {
        
    }

    void TryShowPause() {
        if (!stopped) {
            DoPause();
        }
    }

    void Init() {
        InitView();
        fps.SetActive(false);
        successEffect.SetActive(false);
        SetGameStep(GameStep.TapToStart);
    }

    void InitView() {
        UpdateAudio();
        UpdateVibrate();
        RefreshSkinReminder();
        // Below level 20 the start tips get a 50% chance to show; from level 20 up they keep their
        // scene state.
        if (PlayerMan.Instance.GetLevel() < 20) {
            int v = Random.Range(0, 100);
            if (v < 50) {
                startTips.SetActive(true);
            } else {
                startTips.SetActive(false);
            }
        }
        energyNode.SetActive(false);
        ndDangerWarn.SetActive(false);
        startLevelText.text = "" + PlayerMan.Instance.GetLevel();
        endLevelText.text = "" + (PlayerMan.Instance.GetLevel() + 1);
        // Stored for DelayWin, which repositions the success effect against the camera's later
        // position.
        successAndCameraOffset = mCameraBody.gameObject.transform.position - successEffect.transform.position;
        eggPrefab = Resources.Load<GameObject>("Prefabs/Egg");
        int level = PlayerMan.Instance.GetLevel();

        // Past MaxLevel a random level from 1 to MaxLevel is used, since the int Random.Range
        // excludes its upper bound, and saved death positions are cleared.
        if (level > Constant.MaxLevel) {
            // 随机
            PlayerMan.Instance.ClearDiePosition();
            level = Random.Range(1, Constant.MaxLevel + 1);
            
        }
        GameMan.Instance.level = level;
        GameObject levelObject = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Levels/Level" + level), Vector3.zero, Quaternion.identity);
        levelObject.transform.SetParent(levelContainer.transform);
        // Each level prefab is loaded by name from Resources and shifted 0.5 units right.
        levelObject.transform.Translate(new Vector3(0.5f, 0, 0));
        LevelComponent component = levelObject.GetComponent<LevelComponent>();
        this.levelComponent = component;
        this.bird = component.bird;
        birdRigidBody = this.bird.GetComponent<Rigidbody2D>();
        this.levelObject = levelObject;
        this.success = component.success;
        birdStartPosition = this.bird.transform.position;
        // Progress divides by this distance from the bird's start to the success point.
        totalDistance = component.GetSuccessPosition().x - birdStartPosition.x;
        // Bar width in local units; the bird icon runs from −155 to +155.
        progressWidth = 310;
        UpdateLevelProgress();
        InitDiePositions();
        UpdateKey();
    }

    /// <summary>
    /// Spawns a dead-bird marker at each saved death position, parented beside the bird so the
    /// markers sit in level space.
    /// </summary>
    void InitDiePositions() {
        GameObject diePrefab = Resources.Load<GameObject>("Prefabs/DieBird");
        List<Vector3> list = UnitySingleton<PlayerMan>.Instance.player.dieList;
        for (int i = 0; i < list.Count; i++) {
            GameObject obj = Instantiate<GameObject>(diePrefab, list[i], Quaternion.identity);
            obj.transform.SetParent(bird.transform.parent);
        }
    }

    public Vector3 GetBirdPosition() {
        return bird.transform.position;
    }

    void UpdateLevelProgress() {
        float v = GetLevelProgress();
        this.levelProgress.fillAmount = v;
        // For v = 0.25 the icon sits at −155 + 77.5 = −77.5.
        this.birdProgress.transform.localPosition = new Vector3(-progressWidth * 0.5f + progressWidth * v, birdProgress.transform.localPosition.y, 0);
    }

    void UpdateAudio() {
    }

    void UpdateVibrate() {
    }

    float GetLevelProgress() {
        // Clamped to 0..1, so a bird behind its start shows 0 and one past the goal shows 1.
        return System.Math.Max(0, System.Math.Min(1, ((bird.transform.position.x - birdStartPosition.x) / totalDistance)));
    }

    void UpdateEgg() {
        // Walks backward so RemoveAt does not skip the element that shifts into the freed slot.
        for (int i = eggList.Count - 1; i >= 0; i--) {
            Rigidbody2D rb2d = eggList[i];
            if (rb2d.transform.position.y < 0) {
                eggList.RemoveAt(i);
                Destroy(rb2d.gameObject);
            }
        }
    }

    /// <summary>
    /// Plays the danger particle where the egg was and destroys it; the egg is also dropped from
    /// eggList so later speed updates skip it.
    /// </summary>
    public void RemoveEgg(GameObject egg) {
        AudioPlayer.Instance.Vibrate("Light");
        eggList.Remove(egg.GetComponent<Rigidbody2D>());
        GameObject effect = Resources.Load<GameObject>("Prefabs/DangerParticle");
        GameObject vfx = Instantiate<GameObject>(effect, egg.transform.position, Quaternion.identity);
        vfx.transform.SetParent(bird.transform.parent);
        Destroy(egg);
    }

    /// <summary>
    /// Enforces a minimum forward speed. A bird moving forward slower than the current speed gets x
    /// set to that speed and keeps only downward y: at speed 5, (4.2, 1.5) becomes (5, 0) and (4.2,
    /// −2) becomes (5, −2). Eggs get the same x but keep their y.
    /// </summary>
    void CheckGameOver() {
        Vector2 speed = GetCurrentSpeed();
        if (System.Math.Abs(birdRigidBody.velocity.x) > 0.001f && birdRigidBody.velocity.x < speed.x) {
            float yValue = 0;
            if (birdRigidBody.velocity.y < 0) {
                yValue = birdRigidBody.velocity.y;
            }
            birdRigidBody.velocity = new Vector2(speed.x, yValue);
        }
        for (int i = 0; i < eggList.Count; i++) {
            Rigidbody2D rb2d = eggList[i];
            if (System.Math.Abs(rb2d.velocity.x) > 0.001f && rb2d.velocity.x < speed.x) {
                rb2d.velocity = new Vector2(speed.x, rb2d.velocity.y);
            }
        }
        // A bird with zero or backward x velocity (a fully stopped bird skips the clamp above) or
        // one below y 0 has died.
        if (birdRigidBody.velocity.x <= 0 || bird.transform.position.y < 0) {
            // 死亡  
            ShowFailResult();
        }       
    }

    /// <summary>
    /// isFinished lets only the first of win or end take effect; ReviveGame clears it.
    /// </summary>
    public void OnEnterEnd() {
        if (isFinished) {
            return;
        }
        isFinished = true;
        ShowFailResult();
    }

    public void OnEnterSuccess() { 
        if (isFinished) {
            return;
        }
        isFinished = true;
        GameMan.Instance.OnGameWin();
        StartCoroutine(DelayWin());
    }

    /// <summary>
    /// End is set first, so GetCurrentSpeed now returns zero. The world stops but the bird is
    /// skipped, so it keeps falling; only positive forward x is then zeroed.
    /// </summary>
    public void ShowFailResult() {
        GameMan.Instance.OnGameEnd();        
        AudioPlayer.Instance.PlayEffectByKey("dead", false);
        AudioPlayer.Instance.Vibrate("Light");
        SetGameStep(GameStep.End);
        UpdateGameSpeed(Vector2.zero, true);
        if (birdRigidBody.velocity.x > 0) { // 闪了屏幕的鸟不能这么做
            birdRigidBody.velocity = new Vector2(0, birdRigidBody.velocity.y);
        }
        this.bird.GetComponent<BirdComponent>().SwitchDead();
        // Camera shake: roll to 3°, then −3°, then back to 0 over 0.2 s in total.
        DOTween.Sequence().Append(mCameraBody.gameObject.transform.DORotate(new Vector3(0, 0, 3), 0.05f)).Append(mCameraBody.gameObject.transform.DORotate(new Vector3(0, 0, -3), 0.10f)).Append(mCameraBody.gameObject.transform.DORotate(new Vector3(0, 0, 0), 0.05f));
        Vector3 birdPosition = bird.transform.position;
        // The death point is saved for markers on later loads and passed on so the revive can
        // search near it.
        UnitySingleton<PlayerMan>.Instance.AddDiePosition(birdPosition);   
        StartCoroutine(DelayFail(birdPosition));
    }

    /// <summary>
    /// Picks a particle prefab by tag; any other tag gets the wall particle.
    /// </summary>
    public void PlayWallCrashAnim(Vector3 pos, string tag) {
        string effectName = "Prefabs/WallParticle";
        if (tag == "Snake") {
            effectName = "Prefabs/SnakeParticle";
        }
        else if (tag == "Eagle") {
            effectName = "Prefabs/EagleParticle";
        }
        else if (tag == "Triangle") {
            effectName = "Prefabs/TriangleParticle";
        }
        else if (tag == "Danger") {
            effectName = "Prefabs/BeeParticle";
        }
        GameObject effect = Resources.Load<GameObject>(effectName);
        GameObject vfx = Instantiate<GameObject>(effect, pos, Quaternion.identity);
        vfx.transform.SetParent(bird.transform.parent);
        AudioPlayer.Instance.Vibrate("Light");
    }

    public void DestroyWall(GameObject obj, string tag) {
        PlayWallCrashAnim(obj.transform.position, tag);
        Destroy(obj);
    }

    /// <summary>
    /// Gives the camera, background, eggs and perfect views one velocity so they keep still
    /// relative to each other; ignoreBird leaves the bird's own velocity untouched.
    /// </summary>
    public void UpdateGameSpeed(Vector2 velocity, bool ignoreBird) {
        this.mCameraBody.velocity = velocity;
        if (!ignoreBird) {
            this.birdRigidBody.velocity = velocity;
        }
        this.background.velocity = velocity;
        for (int i = eggList.Count - 1; i >= 0; i--) {
            eggList[i].GetComponent<Rigidbody2D>().velocity = velocity;
        }
        for (int i = perfectList.Count - 1; i >= 0; i--) {
            perfectList[i].GetComponent<Rigidbody2D>().velocity = velocity;
        }
    }

    /// <summary>
    /// Waits 0.6 s so the death shake plays, then opens the fail dialog, whose callback revives at
    /// this death point.
    /// </summary>
    IEnumerator DelayFail(Vector3 birdPosition) {
        yield return new WaitForSeconds(0.6f);
        ResultComponent.CreateAndPop(false, delegate() {
            ReviveGame(birdPosition);
        });
    }

    /// <summary>
    /// Clears eggs and perfect views, places the bird at the revive point, and shifts the camera
    /// and background by the same x delta so the framing matches the moment of death. perfectCount
    /// is kept, but invincibility is cancelled.
    /// </summary>
    void ReviveGame(Vector3 birdPosition) {
        this.isFinished = false;
        this.invincibleTime = 0;
        for (int i = 0; i < eggList.Count; i++) {
            Destroy(eggList[i].gameObject);
        }
        eggList.Clear();
        for (int i = 0; i < perfectList.Count; i++) {
            Destroy(perfectList[i]);
        }
        perfectList.Clear();
        Vector3 pos = levelComponent.FindRevivePosition(birdPosition);
        bird.transform.position = pos;
        birdRigidBody.velocity = Vector2.zero;
        float offsetX = pos.x - birdPosition.x;
        mCameraBody.transform.Translate(offsetX, 0, 0);
        background.transform.Translate(offsetX, 0, 0);
        bird.GetComponent<BirdComponent>().SwitchRevive();
        tapToStart.SetActive(true);
        tapToStartButton.SetActive(true);
        SetGameStep(GameStep.TapToStart);
    }

    /// <summary>
    /// The world keeps moving for 1.7 s after the win, then the success effect is moved by the
    /// camera's current position minus the stored offset, and everything, the bird included, is
    /// stopped.
    /// </summary>
    IEnumerator DelayWin() {
        yield return new WaitForSeconds(1.7f);
        successEffect.SetActive(true);
        successEffect.transform.position = successEffect.transform.position - successAndCameraOffset + mCameraBody.gameObject.transform.position;
        SetGameStep(GameStep.End);
        UpdateGameSpeed(Vector2.zero, false);
        if (birdRigidBody.velocity.x > 0) { // 闪了屏幕的鸟不能这么做
            birdRigidBody.velocity = new Vector2(0, birdRigidBody.velocity.y);
        }
        AudioPlayer.Instance.PlayEffectByKey("level_win", false);
        StartCoroutine(DelayShowResult());    
    }

    /// <summary>
    /// A further 1 s before the win dialog, with no revive callback.
    /// </summary>
    IEnumerator DelayShowResult() {
        yield return new WaitForSeconds(1);
        ResultComponent.CreateAndPop(true, null);
    }

    public void TapScreen() {
        // Taps closer than 0.17 s of game time are ignored.
        if (elapsedTime - lastGenerateTime < 0.17f) {
            return;
        }
        // 判断上方有没有物体
        RaycastHit2D hit2D = Physics2D.Raycast(bird.transform.position, Vector2.up, 1.4f, 4096);
        // The cast goes 1.4 units up against layer mask 4096; a hit means no egg and no lift.
        if (hit2D) {
            return;
        }
        lastGenerateTime = elapsedTime;
        eggDropCount++;
        // Sounds egg_drop1 to egg_drop5; the sixth and later taps in one second repeat egg_drop5.
        if (eggDropCount > 5) {
            eggDropCount = 5;
        }
        AudioPlayer.Instance.PlayEffectByKey("egg_drop" + eggDropCount, false);
        AudioPlayer.Instance.Vibrate("Light");
		// The egg starts at the bird at half scale and grows to the bird's scale in 0.1 s while
		// moving at the current speed.
		GameObject eggObj = Instantiate(eggPrefab, bird.transform.position, Quaternion.identity);
        eggObj.transform.SetParent(bird.transform.parent);
        Vector3 originalScale = bird.transform.localScale;
        eggObj.transform.localScale = originalScale * 0.5f;
        Rigidbody2D rb2d = eggObj.GetComponent<Rigidbody2D>();
        rb2d.velocity = GetCurrentSpeed();
        eggObj.transform.DOScale(originalScale, 0.1f);
        eggList.Add(rb2d);
        Transform trans = bird.transform;
        // An instant 0.7 lift followed by a 0.35 ease over 0.1 s, 1.05 units in total, since
        // DOMoveY's target is read after Translate.
        trans.Translate(0, 0.7f, 0);
        trans.DOMoveY(trans.transform.position.y + 0.35f, 0.1f);
        // The squash and stretch is based on a scale of one rather than the bird's own scale, and
        // it ends at one.
        Vector3 oldScale = Vector3.one;
        Sequence sq = DOTween.Sequence();
        // 这个动画的效果不错
        sq.Append(trans.DOScale(new Vector3(oldScale.x * 1.1f, oldScale.y * 0.9f, oldScale.z * 1.0f), 0.05f).SetEase(Ease.OutElastic));
        sq.Append(trans.DOScale(new Vector3(oldScale.x * 0.95f, oldScale.y * 1.05f, oldScale.z * 1.0f), 0.05f).SetEase(Ease.OutElastic));
        sq.Append(trans.DOScale(new Vector3(oldScale.x * 1.0f, oldScale.y * 1.0f, oldScale.z * 1.0f), 0.05f).SetEase(Ease.OutElastic));
        AudioPlayer.Instance.Vibrate("Light");
	}

    /// <summary>
    /// Zero outside Start. Below level 20 it is always NormalSpeed; otherwise invincibility wins,
    /// then perfects, so level 25 with perfectCount 2 gives 5.6.
    /// </summary>
    public Vector2 GetCurrentSpeed() {
        if (gameStep == GameStep.Start) {
            if (GameMan.Instance.level < 20) {
                return NormalSpeed;
            } else if (IsInvincible()) {
                return AcceSpeed;
            } else {
                if (perfectCount >= 2) {
                    return Normal2Speed;
                } else if (perfectCount >= 1) {
                    return Normal1Speed;
                }
                return NormalSpeed;
            }
        }
        return Vector2.zero;
    }

    public bool HasTopUI() {
        return DialogManager.Instance.HasDialog();
    }

    public void AddPerfectCount(int num) {
        // Ignored while invincible, for num 0, outside Start, or for an id already counted.
        if (invincibleTime > 0) {
            return;
        }
        if (num == 0) {
            return;
        }
        if (gameStep != GameStep.Start) {
            return;
        }
        // bird perfect连击
        if (perfectTriggerMap.ContainsKey(num) && perfectTriggerMap[num]) {
            return;
        }
        perfectTriggerMap[num] = true;
        perfectCount++;
        AudioPlayer.Instance.PlayEffectByKey("perfect", false);
        // On the third perfect the count drops 3→0 and invincibility starts, so the speed pushed
        // next is AcceSpeed from level 20 up.
        if (perfectCount >= 3) {
            perfectCount = 0;
            // 进入效果状态
            OnInvincible();
        }
        UpdateGameSpeed(GetCurrentSpeed(), false);
        // 闪一下perfect
        ShowPerfect();
        RefreshInvincible();
    }

    /// <summary>
    /// Lights one energy icon per perfect and hides the node at zero.
    /// </summary>
    public void RefreshInvincible() {
        if (perfectCount > 0) {
            // 显示perfect触发数
            energyNode.SetActive(true);
            for (int i = 0; i < energyList.Count; i++) {
                energyList[i].SetActive(i < perfectCount);
            }
        } else {
            energyNode.SetActive(false);
        }
    }

    /// <summary>
    /// The frame that crosses zero calls StopAccelerate. stopInvincible lets the bird's bar get one
    /// final value at or below zero and then stops further updates. While active the bar shows the
    /// remaining fraction, for example 2.5 / 5 = 0.5.
    /// </summary>
    void UpdateInvincible() {
        float prevInvincibleTime = this.invincibleTime;
        this.invincibleTime -= Time.deltaTime;
        if (prevInvincibleTime > 0 && invincibleTime <= 0) {
            StopAccelerate();            
        }
        if (invincibleTime <= 0) {
            if (!stopInvincible) {
                this.bird.GetComponent<BirdComponent>().UpdateProgress(invincibleTime / totalInvincibleTime);
            }
            this.stopInvincible = true;
            return;
        }
        this.stopInvincible = false;
        this.bird.GetComponent<BirdComponent>().UpdateProgress(invincibleTime / totalInvincibleTime);
        // 发送激光
        ShootBullet();
        
    }
    bool IsInvincible() {
        return invincibleTime > 0;
    }

    /// <summary>
    /// NormalSpeed matches GetCurrentSpeed here, because perfectCount was reset when invincibility
    /// began and AddPerfectCount refuses perfects while invincible.
    /// </summary>
    void StopAccelerate() {        
        UpdateGameSpeed(NormalSpeed, false);
    }

    public void ShootBullet() {
        // OnInvincible sets the last shot to 5.3, so the first shot fires on the first invincible
        // frame (5.3 minus just under 5 is over 0.1), and later shots fire every 0.1 s.
        if (lastGenerateBulletTime - invincibleTime < 0.1f) {
            return;
        }
        lastGenerateBulletTime = invincibleTime;
		GameObject bulletPrefab = Resources.Load<GameObject>("Prefabs/Bullet");
		// The bullet spawns 1 unit ahead at 18 units/s and is destroyed after 0.41 s, about 7.4
		// units later.
		GameObject bullet = Instantiate(bulletPrefab, bird.transform.position + new Vector3(1, 0, 0), Quaternion.identity);
        bullet.transform.SetParent(bird.transform.parent);
        Rigidbody2D rb2d = bullet.GetComponent<Rigidbody2D>();
        rb2d.velocity = AcceSpeed * 3;
        DOTween.Sequence().AppendInterval(0.41f).AppendCallback(()=> {
            Destroy(bullet);
        });
    }

    /// <summary>
    /// The perfect view spawns 4 units ahead of the bird at y 10 and rides with the world. It is
    /// tracked in perfectList so speed changes and revive reach it until its 0.7 s removal.
    /// </summary>
    public void ShowPerfect() {
		GameObject perfectPrefab = Resources.Load<GameObject>("Prefabs/PerfectView");
		GameObject perfectView = Instantiate(perfectPrefab, new Vector3(bird.transform.position.x + 4, 10, 0), Quaternion.identity);
        perfectView.transform.SetParent(bird.transform.parent);
        Rigidbody2D rb2d = perfectView.GetComponent<Rigidbody2D>();
        rb2d.velocity = GetCurrentSpeed();
        perfectList.Add(perfectView);
        DOTween.Sequence().AppendInterval(0.7f).AppendCallback(()=> {
        	perfectList.Remove(perfectView);
            Destroy(perfectView);
        });
    }

    public void OnInvincible() {
        invincibleTime = totalInvincibleTime = 5;
        // Five seconds of invincibility.
        lastGenerateBulletTime = invincibleTime + 0.3f;
    }

    // 暂停游戏
    void PauseGame() {
		if (stopped) {
			return;
		}
        // No pause in End, so DoPause opens no dialog once the level is over. Pausing only stops
        // Update's logic; rigidbodies keep their velocities.
        if (gameStep == GameStep.End) {
            return;
        }
		stopped = true;
	}

	// 恢复游戏
	void ResumeGame() {
		if (!stopped) {
			return;
		}
		stopped = false;
	}

    /// <summary>
    /// Only works from TapToStart. The step is set before the speed is pushed because
    /// GetCurrentSpeed returns zero outside Start.
    /// </summary>
    public void OnTapToStart() {
        if (gameStep != GameStep.TapToStart) {
            return;
        }
        AudioPlayer.Instance.PlayEffectByKey("button", false);
        canvasAnimator.SetTrigger("CloseUI");
        tapToStart.SetActive(false);
        tapToStartButton.SetActive(false);
        startTips.SetActive(false);
        diamondView.SetActive(false);
        logo.SetActive(false);
        startBirdPosition = bird.transform.position;
        SetGameStep(GameStep.Start);
        UpdateGameSpeed(GetCurrentSpeed(), false);
    }

    public void CollectKey(GameObject obj) {
        AudioPlayer.Instance.PlayEffectByKey("get_key", false);
		GameObject keyPrefab = Resources.Load<GameObject>("Prefabs/KeyAnim");
		GameObject keyObj = Instantiate(keyPrefab, Vector3.zero, Quaternion.identity);
        keyObj.transform.SetParent(keyContainer.transform);
        // The key animation starts at the screen point of the world key and flies to the key
        // container in 0.5 s before UpdateKey refreshes the icons.
        keyObj.transform.position = mCameraBody.gameObject.GetComponent<Camera>().WorldToScreenPoint(obj.transform.position);
        Vector3 target = keyContainer.transform.position;
        Destroy(obj);
        DOTween.Sequence().Append(keyObj.transform.DOMove(target, 0.5f)).AppendCallback(UpdateKey).AppendCallback(()=> {
        	Destroy(keyObj);
        });
        // The level is recorded as having its key collected right away, not when the animation
        // ends.
        UnitySingleton<PlayerMan>.Instance.AddKeyCollectedLevel(UnitySingleton<GameMan>.Instance.level);
    }

    /// <summary>
    /// GameMan.gaming is true only in the Start step.
    /// </summary>
    void SetGameStep(GameStep step) {
        gameStep = step;
        if (gameStep == GameStep.Start) {
            UnitySingleton<GameMan>.Instance.gaming = true;
        } else {
            UnitySingleton<GameMan>.Instance.gaming = false;
        }
	}

    public void OnAudioClicked() {
        AudioPlayer.Instance.PlayEffectByKey("button", false);
        AudioPlayer.Instance.SetEffectOn(!AudioPlayer.Instance.IsEffectOn());
        UpdateAudio();
    }

    public void OnVibrateClicked() {
        AudioPlayer.Instance.PlayEffectByKey("button", false);
        AudioPlayer.Instance.SetVibrateOn(!AudioPlayer.Instance.IsVibrateOn());
        UpdateVibrate();
    }

    public void OnSkinClicked() {
        AudioPlayer.Instance.PlayEffectByKey("button", false);
        AnalyseManager.Instance.TrackEvent("ClickSkin", new Dictionary<string, string>());
        StoreComponent.CreateAndPop(ItemType.SKIN);
    }

    public void OnPauseClicked() {
        AudioPlayer.Instance.PlayEffectByKey("button", false);
        DoPause();
    }

    /// <summary>
    /// Pauses while the rewarded video runs; a reward skips the level, otherwise play resumes.
    /// </summary>
    public void OnSkipClicked() {
        PauseGame();
        AudioPlayer.Instance.PlayEffectByKey("button", false);
        StoreMan.Instance.CheckAndShowRewardVideo("skip", delegate(bool rewarded) {
            if (rewarded) {
                // 关卡加1
                GameMan.Instance.SkipLevel();
            } else {
                ResumeGame();
            }
        });        
    }

    /// <summary>
    /// The dialog opens whenever stopped is true afterwards, which includes a game already paused
    /// by a skip video; TryShowPause checks stopped first to avoid that.
    /// </summary>
    void DoPause() {
        PauseGame();
        if (stopped) {
            PauseComponent.CreateAndPop(delegate() {
                ResumeGame();
            }, delegate () {
                UnitySingleton<GameMan>.Instance.OnGameRefresh();
                UnitySingleton<GameMan>.Instance.CheckAndEnterGameScene();
            });
        }
    }

}

/*
 * Runs one chapter of play as a scene singleton: it loads the stage tables once data is ready,
 * spawns either a boss or a randomised wave of balls, and tracks score, coins, kills and abilities
 * until the stage is cleared or lost. GameStart starts the spawn coroutines, EnemyDestroyed counts
 * kills toward StageClear, and GameOver ends the run. StageClear either offers an ability choice
 * through ShowStageClear or shows the game-clear popup, and ReadyToNextPlay then applies the
 * chosen ability and moves on one stage. Coroutines read the shared flags isPlaying, stopSpawning
 * and canShoot, so spawning pauses whenever play stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using ObjectPool;

public class InGameManager : GameObjectSingleton<InGameManager>
{
    #region Editors

    [SerializeField] protected bool isTestMode;

    #endregion Editors


    #region Private Variables

    /// <summary>
    /// Caps how many coins SpawnCoinCoutine may create per frame before yielding, scaled by the
    /// coin count.
    /// </summary>
    readonly int MAX_COIN_SPAWN_COUNT_PER_SEC = 20;
    /// <summary>
    /// Starts at 1. Start may replace it with the saved stage, and ReadyToNextPlay raises it.
    /// </summary>
    int curStage = 1;
    Shooter currentShooter;
    Shooter subShooter;
    bool isDataLoaded;
    bool isPlaying;
    /// <summary>
    /// Set by ReadyToContinuePlay so that the next GameStart resumes the paused run instead of
    /// resetting counters and starting new spawn coroutines.
    /// </summary>
    bool isContinuePlay;
    bool isGameOver;
    bool isStageCleared;
    bool canShoot = false;

    GameMode gameMode;

    double totalScore;
    double acquriedCoin;
    double acquriedJewel;
    /// <summary>
    /// Counts weighted units rather than balls: each spawned ball adds 1, 3, 7 or 15 by level, and
    /// StageClear fires once totalDestroyCount reaches this total.
    /// </summary>
    int totalSpawnCount;
    int totalDestroyCount;
    int currentEnemyCount;
    /// <summary>
    /// Lets SpawnEnemies end early. The coroutine clears the flag again when it sees it.
    /// </summary>
    bool stopSpawning;

    StageMeta stageData;
    StageMeta nextStageData;
    BossData bossData;
    List<Boss> bosses = new List<Boss>();

    List<AbilityData> allAbilities = new List<AbilityData>();
    List<AbilityData> aquiredAbilities = new List<AbilityData>();
    int pierceCount;

    AbilityData critialData;
    bool isMagnetic;
    #endregion Private Variables


    #region Public Properties

    public int UseHeart { get; set; }
    public int GetHeart { get; set; }

    public bool IsDataLoaded { get { return isDataLoaded; } }

    public GameMode GameMode { get { return gameMode; } }

    public bool IsPlaying { get { return isPlaying; } set { isPlaying = value; } }

	public bool IsGameOver { get { return isGameOver; } }

	public bool CanShoot { get { return canShoot; } }

    public double AcquiredCoin { get { return acquriedCoin; } }

    public double AcquriedJewel { get { return acquriedJewel; } }

    /// <summary>
    /// Rounds the bonus up, e.g. 250 coins at bonus_rate 10 gives Ceil(250 * 0.1) = 25.
    /// </summary>
    public double UserBonusCoin { get { return Mathf.Ceil((float)acquriedCoin * ((float)DataManager.Instance.UserData.BonusData.bonus_rate / 100)); } }

    public Shooter CurShooter { get { return currentShooter; } }

    public List<Boss> Bosses { get { return bosses; } }

    public List<AbilityData> AquiredAbilies { get { return aquiredAbilities; } }

    public int PierceCount { get { return pierceCount; } }

    public bool IsMagnetic { get { return isMagnetic; } }

    public StageMeta StageData { get { return stageData; } }
    /// <summary>
    /// On boss stages this returns the summed remaining HP over the summed max HP of every boss,
    /// e.g. 300/1000 gives 0.3. Otherwise it returns the kill ratio against the weighted spawn
    /// total.
    /// </summary>
    public float GetProgress()
    {
		if (IsBossStage && bosses.Count > 0)
		{
			var cur = 0f;
			var max = 0f;
			foreach (var boss in bosses)
			{
				cur += boss.CurHp;
				max += boss.MaxHp;
			}

			return cur / max;
		}
		else
		{
			return (float)totalDestroyCount / (float)totalSpawnCount;
		}
	}

	public double Score { get { return totalScore; } }

	public bool IsBossStage { get { return stageData.boss > 0; } }

    public bool IsNextBossStage { get { return nextStageData != null && nextStageData.boss > 0; } }

    public int CurStage { get { return curStage; } }

    public int CurEnemyCount { get { return currentEnemyCount; } }
	#endregion Public Properties


	#region Public Functions

	/// <summary>
	/// Ignored until the UI is ready or while a game over is pending. A continued run grants three
	/// seconds of invincibility and reuses the spawn coroutine already waiting on isPlaying, so it
	/// does not start a new one.
	/// </summary>
	public void GameStart()
	{
        if (!InGameUI.Instance.IsReadyToPlay)
            return;

		if (isGameOver)
			return;

		isPlaying = true;
		isGameOver = false;
		if (!isContinuePlay)
		{
			totalDestroyCount = 0;
			currentEnemyCount = 0;
		}
		else
		{
			currentShooter.SetInvincible(3);
		}

		if (isStageCleared)
			isStageCleared = false;

		InGameUI.Instance.GameStart();

		// bossData is rebuilt whenever the stage has a boss, and it decides whether a boss or a
		// wave is spawned below.
		if (stageData.boss > 0)
			bossData = new BossData(MetaDataManager.Instance.GetBossMeta(stageData.boss));

		if (!isContinuePlay)
		{
			if (bossData != null)
				StartCoroutine(SpawnBoss());
			else
				StartCoroutine(SpawnEnemies());
		}

		isContinuePlay = false;
    }

	/// <summary>
	/// The guards make this run once per run, and never after a clear or while play is stopped. The
	/// sub shooter is destroyed, but the main shooter is only told to die, so ReadyToContinuePlay
	/// can show it again.
	/// </summary>
	public void GameOver()
	{
		if (isStageCleared)
			return;

		if (isGameOver)
			return;

		if (!isPlaying)
			return;

		isGameOver = true;
		isPlaying = false;
		currentShooter.Die();

		if (subShooter != null)
		{
			subShooter.Die();
			Destroy(subShooter.gameObject);
			subShooter = null;
		}

		GameOverPopup.ShowPopup();
	}

	public void SpawnEnemy(EnemyData data, Vector3 pos, Direction direction = Direction.NONE)
	{
		// The ball's level picks both the pool type and the effect type, through the theme's level
		// tables.
		var ball = EasyObjectPool.instance.GetObjectFromPool(GetBallLevelType(data.level), pos, Quaternion.Euler(Vector3.zero)).GetComponent<Ball>();
		ball.SetData(data, GetBallFxType(data.level), direction);

        currentEnemyCount++;
    }

    /// <summary>
    /// Score grows by the ball's full HP. Only non-boss stages clear here; boss stages clear
    /// elsewhere.
    /// </summary>
    public void EnemyDestroyed(EnemyData data)
    {
        currentEnemyCount--;
        totalDestroyCount++;
        totalScore += data.maxHp;
        InGameUI.Instance.UpdateProgress();

        if (!IsBossStage && totalDestroyCount >= totalSpawnCount)
			StageClear();
	}

	public void SpawnCoin(EnemyData data, Vector3 pos)
	{
        StartCoroutine(SpawnCoinCoutine(data, pos));
    }

    public void AcquireCoin(double value)
    {
        acquriedCoin += value;
        InGameUI.Instance.UpdateCoinText(acquriedCoin);
    }

	/// <summary>
	/// Only prepares the shooter and UI. Play resumes when GameStart is next called with
	/// isContinuePlay set.
	/// </summary>
	public void ReadyToContinuePlay()
	{
        isContinuePlay = true;
        isGameOver = false;
        currentShooter.Show();
        InGameUI.Instance.ReadyToContinuePlay();
    }

    /// <summary>
    /// Leftover balls, coins and bosses are cleared before the new ability is applied. The stage
    /// and next-stage tables then move forward by one, and play stays stopped until GameStart.
    /// </summary>
    public void ReadyToNextPlay(AbilityData selected)
    {
        ClearObjects();

        aquiredAbilities.Add(selected);

        if (selected.AbilityID == AbilityID.ability_EXTRA_HEART)
        {
            GetHeart++;
            InGameUI.Instance.UpdateHeartText();
        }

        if (selected.AbilityID == AbilityID.ability_SUB1)
            CreateSubShooter();

        UpdateAbilities();

        curStage++;
        stageData = MetaDataManager.Instance.GetStageMeta(
            (int)GameManager.Instance.SelectedChapterId, curStage);
        nextStageData = MetaDataManager.Instance.GetStageMeta(
            (int)GameManager.Instance.SelectedChapterId, curStage + 1);

        InGameUI.Instance.ReadyToNextPlay(selected);
        isPlaying = false;
    }

	/// <summary>
	/// Runs once per stage. When no next stage exists, the chapter counts as finished and no
	/// ability choice is offered. Boss state is reset so the next GameStart can decide again.
	/// </summary>
	public void StageClear()
	{
        if (isStageCleared)
            return;

        isStageCleared = true;
        canShoot = false;

        if (nextStageData != null)
        {
            StartCoroutine(ShowStageClear());
        }
        else
        {
            GameClearPopup.ShowPopup();
        }

        bossData = null;
        bosses.Clear();
    }
    #endregion Public Functions

    #region User Data Function
    /// <summary>
    /// Every acquired DPS ability adds its effect value, cast to int, on top of the item's base
    /// DPS, so duplicates stack.
    /// </summary>
    public int GetInGameDPS(ItemData data)
    {
        var dps = data.Dps;

        foreach(var ability in aquiredAbilities)
        {
            if (ability.AbilityID == AbilityID.ability_DPS)
                dps += (int)ability.MetaData.effect_value;
        }


        return dps;
    }

    public int GetInGamePower(ItemData data)
    {
        var power = data.Power;

        foreach (var ability in aquiredAbilities)
        {
            if (ability.AbilityID == AbilityID.ability_POW)
                power += (int)ability.MetaData.effect_value;
        }

        return power;
    }

    /// <summary>
    /// Coin abilities add their percentages, e.g. two abilities of 10 and 5 turn a coin worth 20
    /// into 20 * 1.15 = 23.
    /// </summary>
    public double GetInGameCoinUp(CoinData data)
    {
        double coin = data.value;
        var rate = 0f;

        foreach (var ability in aquiredAbilities)
        {
            if (ability.AbilityID == AbilityID.ability_COIN)
                rate += ability.MetaData.effect_value;
        }

        return coin * (1 + rate / 100f);
    }

    /// <summary>
    /// The effect value is treated as a fraction, e.g. 0.15 becomes 15, and a roll of 0 to 99 below
    /// it succeeds, about 15% of the time. Only the first critical ability found by UpdateAbilities
    /// counts.
    /// </summary>
    public bool IsCritical()
    {
        if (critialData != null)
        {
            var rand = Random.Range(0, 100);

            if (rand < Mathf.CeilToInt(critialData.MetaData.effect_value * 100f))
                return true;
        }

        return false;
    }
    #endregion

    #region 사운드
    /// <summary>
    /// Chapters outside the five cases leave the current music unchanged.
    /// </summary>
    public void PlayBGM()
    {
        switch (GameManager.Instance.SelectedChapterId)
        {
            case ChapterID.CHAPTER_01:
                SoundManager.Instance.PlayBGM(SoundBGM.bgm_chapter1);
                break;
            case ChapterID.CHAPTER_02:
                SoundManager.Instance.PlayBGM(SoundBGM.bgm_chapter2);
                break;
            case ChapterID.CHAPTER_03:
                SoundManager.Instance.PlayBGM(SoundBGM.bgm_chapter3);
                break;
            case ChapterID.CHAPTER_04:
                SoundManager.Instance.PlayBGM(SoundBGM.bgm_chapter4);
                break;
            case ChapterID.CHAPTER_05:
                SoundManager.Instance.PlayBGM(SoundBGM.bgm_chapter5);
                break;
        }
    }
    #endregion
    #region MonoBehaviour Functions

    /// <summary>
    /// Without a GameManager, outside test mode, the scene hands off to the splash scene. It
    /// returns before base.Awake, so this instance is never set up as the singleton.
    /// </summary>
    protected override void Awake()
    {
        if (!isTestMode && GameManager.Instance == null)
        {
            Transition.LoadLevel(StringValues.Scene.SCENE_SPLASH, 0.5f, Color.white);
            return;
        }

        base.Awake();

        Application.targetFrameRate = 60;

        Ball.sortingOrder = 30;
	}

	/// <summary>
	/// Waits for the other managers and the user data before reading any tables. The saved stage is
	/// used only when continue play is enabled and the selected chapter is the user's current one.
	/// IsDataLoaded turns true last.
	/// </summary>
	protected IEnumerator Start()
    {
		yield return new WaitUntil(() => ThemeManager.Instance != null && DataManager.Instance != null && InGameUI.Instance != null);
        yield return new WaitUntil(() => DataManager.Instance.IsDataLoaded);

        if (currentShooter == null)
        {
            currentShooter = CreateShooter();
        }

        currentShooter.SetData(DataManager.Instance.GetItemData(DataManager.Instance.UserCurItem), false);

        if (DataManager.Instance.ConfigData.continue_play == "Y"
            && GameManager.Instance.SelectedChapterId == DataManager.Instance.UserChapter)
        {
            curStage = DataManager.Instance.UserData.stage;
        }

        stageData = MetaDataManager.Instance.GetStageMeta(
            (int)GameManager.Instance.SelectedChapterId, curStage);
        nextStageData = MetaDataManager.Instance.GetStageMeta(
            (int)GameManager.Instance.SelectedChapterId, curStage + 1);

        InitAbility();

        isDataLoaded = true;
    }

	protected void Update()
	{
		// Editor-only shortcut that stops the wave and forces a stage clear.
		if (Application.isEditor && Input.GetKey(KeyCode.C))
		{
			stopSpawning = true;
			StageClear();
		}

        CheckAbilityInvincible();
	}

	#endregion MonoBehaviour Functions


	private Shooter CreateShooter()
	{
		var obj = Instantiate(Resources.Load<GameObject>("Prefabs/Shooter/Shooter_" + (int)DataManager.Instance.UserCurItem));
		obj.transform.position = ThemeManager.Instance.cannonSpawnPos;
		return obj.GetComponent<Shooter>();
	}

	/// <summary>
	/// Shooting stays off while the boss's spawn sequence runs and is turned back on when it ends.
	/// </summary>
	private IEnumerator SpawnBoss()
	{
		canShoot = false;
		var boss = Instantiate(ThemeManager.Instance.bossPrefab).GetComponent<Boss>();
        bosses.Add(boss);
		yield return StartCoroutine(boss.ShowSpawn(bossData, stageData));
		canShoot = true;
    }

	/// <summary>
	/// Splits the stage reward into spawnCount ball HPs and then releases the balls one at a time.
	/// Each release waits for isPlaying, so a pause or game over holds the wave in place.
	/// </summary>
	private IEnumerator SpawnEnemies()
	{
		canShoot = true;

		var spawnCount = Random.Range(stageData.spawn_min, stageData.spawn_max + 1);
		var spawnReward = stageData.reward;
        var realReward = 0;
		// Integer division, e.g. reward 100 over 5 balls gives an average of 20.
		var avgReward = spawnReward / spawnCount;
        var maxLevel = stageData.ball_max_lv;
        Debug.Log("STAGE " + curStage + "Spawn Count " + spawnCount + "/nReward " + spawnReward + "/nMaxLevel " + maxLevel);

        List<EnemyData> eDatas = new List<EnemyData>();

        totalSpawnCount = 0;

        for (var i = 0; i < spawnCount; i++)
		{
            int reward = 0;

            // The first ball gets ball_min, middle balls get about 90 to 110% of the average, and
            // the last takes whatever is left. E.g. 100 with ball_min 5 and three middles of 20
            // leaves 35 for the last. If the middles overspend, the remainder can be zero or less,
            // and then no ball is made.
            if (i == spawnCount - 1) {
                reward = spawnReward;
            } else if (i == 0) {
                reward = stageData.ball_min;
            }
            else {
                reward = (int)Random.Range(avgReward * 0.9f, avgReward * 1.1f);
            }

            spawnReward -= reward;

            if (reward > 0)
            {
                    EnemyData eData = new EnemyData();
                    // The level is capped by both the stage maximum and the HP, e.g. HP 10 allows
                    // levels 1 to 3, since level 4 needs at least 15.
                    eData.level = Random.Range(1, Mathf.Min(maxLevel, GetMaxLevelByHp(reward)) + 1);
                    eData.maxHp = reward;
                    eData.curHp = reward;

                    eDatas.Add(eData);
         
                    totalSpawnCount += GetTotalSpawnCountByLevel(eData.level);

                    realReward += eData.maxHp;
			}
		}

        Debug.Log("Reward " + stageData.reward + " Real Reward " + realReward);
       
        for (int i = 0; i < eDatas.Count; i++)
        {
            if (stopSpawning)
            {
                stopSpawning = false;
                yield break;
            }

            yield return new WaitUntil(() => isPlaying);

            var spawnPosition = GetRandomEnemySpawnPos();
            SpawnEnemy(eDatas[i], spawnPosition);
            yield return new WaitForSeconds(Random.Range(stageData.spawn_time_min, stageData.spawn_time_max));
        }

       
    }

    /// <summary>
    /// Levels outside 1 to 4 fall back to the level-1 pool type.
    /// </summary>
    PoolObjectType GetBallLevelType(int level)
    {
        switch(level)
        {
            case 1:
                return ThemeManager.Instance.ballInfo01.poolType;

            case 2:
                return ThemeManager.Instance.ballInfo02.poolType;

            case 3:
                return ThemeManager.Instance.ballInfo03.poolType;

            case 4:
                return ThemeManager.Instance.ballInfo04.poolType;
        }

        return ThemeManager.Instance.ballInfo01.poolType;
    }

    PoolFXObjectType GetBallFxType(int level)
    {
        switch (level)
        {
            case 1:
                return ThemeManager.Instance.ballFxInfo01.poolType;

            case 2:
                return ThemeManager.Instance.ballFxInfo02.poolType;

            case 3:
                return ThemeManager.Instance.ballFxInfo03.poolType;

            case 4:
                return ThemeManager.Instance.ballFxInfo04.poolType;
        }

        return ThemeManager.Instance.ballFxInfo01.poolType;
    }

    private Vector2 GetRandomEnemySpawnPos()
    {
        // Places the ball 2 units beyond the left or right play bound, chosen at random, at a
        // height between 5.5 and 7.5.
        var x = Random.Range(0, 2) == 0 ? ThemeManager.Instance.minPosX - 2 : ThemeManager.Instance.maxPosX + 2;
        var y = Random.Range(5.5f, 7.5f);
        return new Vector2(x, y);
    }

    /// <summary>
    /// Turns a ball's HP into coins of about coin_unit each, plus one coin for the remainder. E.g.
    /// HP 47 with unit 10 gives four coins worth 5 to 15 each, since the int Random.Range excludes
    /// its upper bound, and a fifth coin worth 7.
    /// </summary>
    private IEnumerator SpawnCoinCoutine(EnemyData data, Vector3 pos)
    {
        SoundManager.Instance.PlaySFX(SoundFX.spawn_coin);

        var count = data.maxHp / stageData.coin_unit;
        // The counter check below yields after every seq + 2 coins. E.g. 4 coins gives seq 1, so
        // three coins are made in the first frame.
        var seq = Mathf.CeilToInt(count / (float)MAX_COIN_SPAWN_COUNT_PER_SEC);
        var seqCount = 0;
        var halfCoint = stageData.coin_unit / 2;

        for (var i = 0; i < count; i++)
        {
            var coinData = new CoinData();
            // Units below 3 skip the random spread, so every coin is worth exactly the unit.
            coinData.value = (stageData.coin_unit < 3) ? stageData.coin_unit : Random.Range(stageData.coin_unit - halfCoint, stageData.coin_unit + halfCoint + 1);

            var obj = EasyObjectPool.instance.GetObjectFromPool(PoolObjectType.gold_coin, pos, Quaternion.Euler(Vector3.zero));
            var coin = obj.GetComponent<Coin>();
            coin.SetData(coinData);

            if (seqCount++ > seq)
            {
                seqCount = 0;
                yield return null;
            }
        }

		if (data.maxHp % stageData.coin_unit > 0)
		{
            var coinData = new CoinData();
            coinData.value = data.maxHp % stageData.coin_unit;

            var obj = EasyObjectPool.instance.GetObjectFromPool(PoolObjectType.gold_coin, pos, Quaternion.Euler(Vector3.zero));
            var coin = obj.GetComponent<Coin>();
            coin.SetData(coinData);
        }
    }

    /// <summary>
    /// After a 1.5 second pause, this builds the offer list. Hidden abilities are dropped.
    /// Abilities with overlap "Y" are always offered again, while the rest are offered only if not
    /// yet acquired, and each entry is a new AbilityData copy.
    /// </summary>
    private IEnumerator ShowStageClear()
    {
        yield return new WaitForSeconds(1.5f);

        List<AbilityData> enableAbilities = new List<AbilityData>();
        
        foreach(var data in allAbilities)
        {
            if (data.MetaData.visible.Equals("N"))
                continue;

            if (data.MetaData.overlap.Equals("Y"))
            {
                enableAbilities.Add(new AbilityData(data));
            }
            else
            {
                var find = aquiredAbilities.Find(a => a.AbilityID == data.AbilityID);

                if (find == null)
                    enableAbilities.Add(new AbilityData(data));
            }
        }

        Dorteria.Utils.Shuffle(enableAbilities);

        List<AbilityData> selected = new List<AbilityData>();
        // Counts the distinct IDs that can ever be rolled, so the loop below can stop when fewer
        // than three are possible.
        int selectable = enableAbilities.Where(a => a.MetaData.rate > 0).Select(a => a.AbilityID).Distinct().Count();

        // Passes over the shuffled list again and again, and each ID not yet picked joins with its
        // rate as a percent chance, until three are chosen or every rollable ID has been picked.
        while (selected.Count < 3 && selected.Count < selectable)
        {
            foreach (var data in enableAbilities)
            {
                var find = selected.Find(a => a.AbilityID == data.AbilityID);

                if (find == null && selected.Count < 3 && Random.Range(0, 100) < data.MetaData.rate)
                    selected.Add(data);
            }
        }

        StageClearPopup.ShowPopup(selected);
    }

    /// <summary>
    /// Only balls and coins whose isPooled is false go back to the pool. Every boss object is
    /// destroyed; the bosses list field is left alone here, because StageClear clears it.
    /// </summary>
    private void ClearObjects()
    {
        var balls = FindObjectsOfType(typeof(Ball));

        foreach (Ball ball in balls)
        {
            if (ball.isPooled == false)
            {
                EasyObjectPool.instance.ReturnObjectToPool(ball.gameObject);
            }
        }

        var coins = FindObjectsOfType(typeof(Coin));

        foreach (Coin coin in coins)
        {
            if (coin.isPooled == false)
            {
				EasyObjectPool.instance.ReturnObjectToPool(coin.gameObject);
            }
        }

        var bosses = FindObjectsOfType(typeof(Boss));

        foreach (Boss boss in bosses)
        {
            Destroy(boss.gameObject);
        }
    }

    /// <summary>
    /// Maps a ball level to its weighted count toward totalSpawnCount. Unknown levels count as 1.
    /// </summary>
    private int GetTotalSpawnCountByLevel(int level)
    {
        switch (level)
        {
            case 1:
                return 1;
            case 2:
                return 3;
            case 3:
                return 7;
            case 4:
                return 15;
        }

        return 1;
    }

    /// <summary>
    /// Returns the highest level whose weighted count fits in the HP, e.g. HP 7 to 14 gives 3.
    /// </summary>
    private int GetMaxLevelByHp(int hp)
    {
        if (GetTotalSpawnCountByLevel(4) <= hp)
            return 4;
        else if (GetTotalSpawnCountByLevel(3) <= hp)
            return 3;
        else if (GetTotalSpawnCountByLevel(2) <= hp)
            return 2;
        else
            return 1;
    }

    /// <summary>
    /// Builds one AbilityData per ability meta entry. ShowStageClear draws its offers from this
    /// list.
    /// </summary>
    private void InitAbility()
    {
        foreach(var meta in MetaDataManager.Instance.AbilityMetas)
        {
            var ad = new AbilityData((AbilityID)meta.id);
            allAbilities.Add(ad);
        }
    }

    /// <summary>
    /// Recomputed after each new ability: pierce values are summed, while critical and magnetic
    /// only check whether the ability is present.
    /// </summary>
    private void UpdateAbilities()
    {
        var piereces = aquiredAbilities.FindAll(a => a.AbilityID == AbilityID.ability_PIERCE);

        pierceCount = 0;

        foreach (var pierce in piereces)
            pierceCount += (int)pierce.MetaData.effect_value;

        critialData = aquiredAbilities.Find(a => a.AbilityID == AbilityID.ability_CRITICAL);

        isMagnetic = aquiredAbilities.Find(a => a.AbilityID == AbilityID.ability_MAGNETIC) != null;
    }

    /// <summary>
    /// Runs every frame from Update while playing. CheckTrigger receives the frame time, and when
    /// it fires the shooter gets the ability's effect_time of invincibility.
    /// </summary>
    private void CheckAbilityInvincible()
    {
        if (!isPlaying)
            return;

        AbilityData data = aquiredAbilities.Find(a => a.AbilityID == AbilityID.ability_INVINCIBLE);

        if (data != null
            && data.CheckTrigger(Time.deltaTime))
        {
            CurShooter.SetInvincible(data.MetaData.effect_time);
        }
    }

    /// <summary>
    /// Loads the same shooter prefab as the main shooter and hands it the main shooter's data
    /// through SetSubData.
    /// </summary>
    private void CreateSubShooter()
    {
        var prefab = Resources.Load<GameObject>("Prefabs/Shooter/Shooter_" + (int)DataManager.Instance.UserCurItem);
        var obj = Instantiate(prefab);
        subShooter = obj.GetComponent<Shooter>();
        subShooter.SetSubData(currentShooter.Data);
    }
}

/*
 * Runs the star task boards on the win results screen. Enable reads which stars were earned, gives
 * each earned star the next free top-bar background as its fly target, and fills the task labels.
 * ShowTaskBoards, TaskBoardSlideInFinished and the star animation callback form a loop that slides
 * in one board and plays its star before moving on. After the last board, every board slides out,
 * and once all slide-outs have reported, the controller's StarAnimationsFinished runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIElementStars : UIElementBase
{	
	public ParticleSystem starParticle;
	public AnimationCurve forwardCurve;
	public AnimationCurve backwardCurve;
	
	public AnimationCurve starFlyCurve;
	
	private SpringWidget topBar;
	
	// This array defines our various stars.  By default we need three of them of different types
	public Star[] stars;
	
	private UISprite[] starBGs;

	private LevelType levelType = LevelType.CRATE;
	
	
	public UISprite iconOfObjectTask;
	public DMUILocalize objectTaskLabel;
	public UILabel matchNum;
	
	public UISprite bossBattleSprite;
	
	
	private DMUILocalize matchTaskLocalize;
	public UISysFontLabel matchTaskLabel;
	
	private DMUILocalize scoreTaskLocalize;
	public UISysFontLabel scoreTaskLabel;
	
	
	/// <summary>
	/// Index of the board being shown; it starts at -1 so the first ShowTaskBoards call moves to
	/// board 0.
	/// </summary>
	private int currentSlidingTaskBoard = -1;
	
	
	/// <summary>
	/// Counts slide-out callbacks; the controller is notified when it reaches the number of stars.
	/// </summary>
	private int slidingAnimFinishedCounter = 0;
	
	// these keep track of the total owned stars
	private int currentOwnedStarsNum = 0;

	public override void Enable(Dictionary<string, string> propertyList)
	{		
		base.Enable(propertyList);
		this.currentOwnedStarsNum = 0;
		this.currentSlidingTaskBoard = -1;
		this.slidingAnimFinishedCounter = 0;
		UIElementLevelWinTopBar topElement = (UIElementLevelWinTopBar)this.controller.FindElement("PanelTopBar", true);
		
		if(topElement)
			this.starBGs = topElement.starBGs;
			
		if(propertyList != null)
		{
			if(propertyList.ContainsKey("levelType"))
			{
				// Parsed with Enum.Parse, which takes a member name or a numeric string; an
				// unknown name throws.
				this.levelType = (LevelType) System.Enum.Parse(typeof(LevelType), propertyList["levelType"]);
			}
			
			if(propertyList.ContainsKey("MatchesLeft"))
			{
				string matchesLeft = propertyList["MatchesLeft"];
				// The value is parsed and printed back, so "07" shows as 7.
				this.matchNum.text = int.Parse(matchesLeft).ToString(); 
			}
			
			if(propertyList.ContainsKey("getObjectStar"))
			{
				this.stars[0].GetStar = true;
				this.stars[0].targetFlyTo = this.starBGs[currentOwnedStarsNum].gameObject;
				this.currentOwnedStarsNum++;
			}
			
			if(propertyList.ContainsKey("getMatchStar"))
			{
				this.stars[1].GetStar = true;
				this.stars[1].targetFlyTo = this.starBGs[currentOwnedStarsNum].gameObject;
				this.currentOwnedStarsNum++;
			}
			
			if(propertyList.ContainsKey("getScoreStar"))
			{
				this.stars[2].GetStar = true;
				this.stars[2].targetFlyTo = this.starBGs[currentOwnedStarsNum].gameObject;
				this.currentOwnedStarsNum++;
			}
			
			if (propertyList.ContainsKey("isBossBattle"))
			{
				// Parsed as an integer; only 1 shows the boss sprite, and any other number hides
				// it.
				if (int.Parse(propertyList["isBossBattle"]) == 1)
				{
					bossBattleSprite.gameObject.SetActive(true);
				}
				else
				{
					bossBattleSprite.gameObject.SetActive(false);
				}
			}
			
			
			if(propertyList.ContainsKey("parMatches"))
			{
				if(this.matchTaskLabel != null)
				{
					matchTaskLocalize = this.matchTaskLabel.GetComponent<DMUILocalize>();
					if(this.matchTaskLocalize != null)
					{
						string  parMatches = propertyList["parMatches"];
						
						// Localize runs first so the label text read next is the localized format
						// string; its {0} is then filled with parMatches, and the score label
						// below does the same with ParScore3.
						this.matchTaskLocalize.Localize();
						string t = this.matchTaskLabel.Text;
						t = string.Format(t, parMatches);
						this.matchTaskLabel.Text = t;
					}
				}
			}
			
			if (propertyList.ContainsKey("ParScore3"))
			{
				if (this.scoreTaskLabel != null)
				{
					this.scoreTaskLocalize = this.scoreTaskLabel.GetComponent<DMUILocalize>();
					if (this.scoreTaskLocalize != null)
					{
						string parScore = propertyList["ParScore3"];
						
						this.scoreTaskLocalize.Localize();
						string fiveMillionFormat = this.scoreTaskLabel.Text;
						fiveMillionFormat = string.Format(fiveMillionFormat, parScore);
						this.scoreTaskLabel.Text = fiveMillionFormat;
					}
				}
			}
		}
		
		// The object task's icon and text key both come from the level type parsed above.
		this.iconOfObjectTask.spriteName = GCSDataHelper.getLevelObjectTextureName(this.levelType);
		this.objectTaskLabel.setKey(GCSDataHelper.getLevelObjectTextKey(this.levelType));
		
		if(topElement)
			this.topBar =  topElement.GetComponent<SpringWidget>() ;
		
		if( this.topBar)	
			this.topBar.Init((new Vector2(this.topBar.transform.localPosition.x, this.topBar.transform.localPosition.y)));
		
		if(this.topBar)
		{
			// Stars get their fly curve, particle and target widget only when the top bar has a
			// spring widget.
			foreach(Star s in this.stars)
			{
				s.flyCurve = this.starFlyCurve;
				s.particle = this.starParticle;
				s.targetFlyToWidget = this.topBar;
			}
		}
		
	}
	
	public void ShowTaskBoards()
	{
		this.currentSlidingTaskBoard ++;
		
		
		
		
		// Each call shows the next board; once past the last index, it hides all boards instead.
		if(this.currentSlidingTaskBoard < this.stars.Length)
		{
			this.stars[this.currentSlidingTaskBoard].gameObject.SetActive(true);
			
			this.stars[this.currentSlidingTaskBoard].SlideInStarBoard(this.forwardCurve, this, "TaskBoardSlideInFinished");
			
		}
		else
		{
			this.HideTaskBoards();
		}
	}
	
	public void HideTaskBoards()
	{
		
		for(int i=0; i<this.stars.Length; ++i)
		{
			this.stars[i].SlideOutStarBoard(this.backwardCurve, this, "TaskBoardSlideOutFinished");
		}
	}
	
	public void TaskBoardSlideInFinished()
	{
		// After a board slides in, its star animation plays and calls ShowTaskBoards by name to
		// advance.
		this.stars[this.currentSlidingTaskBoard].PlayStarAnimation(this, "ShowTaskBoards");
	}
	
	public void TaskBoardSlideOutFinished()
	{
		this.slidingAnimFinishedCounter++;
		
		// All boards must report before the controller continues, which assumes the controller is
		// the win results screen.
		if(this.slidingAnimFinishedCounter == this.stars.Length)
		{
			((UIControlLevelResultsWin)this.controller).StarAnimationsFinished();
		}
	}
	
	
}

/*
description:各个按钮的监听事件
date:2016-03-22
*/

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ButtonListener : MonoBehaviour {

    /*
     1. 主界面
     2. 年龄界面
     3. 课程界面
    */

    static Dictionary<string, int> amm;

    private string menuePreStateStr = "MenuePreState";

    public GameObject agePage, mainPage, levelPage, GameManager;
    /// <summary>
    /// Receives every button message. If left unassigned, Update fills it with the third component
    /// on GameManager, so the result depends on the component order there.
    /// </summary>
    public Component mainMenueHandle;

    private Button btn;

    void Start()
    {
        
        btn = GetComponent<Button>();

        //add listener of button 'onClick' event
        if (btn != null)
        {
            // The lambda captures btn, and OnClick dispatches on this object's tag and name, not
            // on the sender argument.
            btn.onClick.AddListener(() => { OnClick(btn.gameObject); });
        }
    }

    void Update()
    {
       
        // Looks GameManager up by name every frame until it is found. Once mainMenueHandle is set,
        // neither branch does any more work.
        if (GameManager == null)
        {
            GameManager = GameObject.Find("GameManager").gameObject;
        }
        else if (mainMenueHandle == null && GameManager.GetComponents<Component>().Length >= 3)
        {
            mainMenueHandle = GameManager.GetComponents<Component>()[2];
           
            ButtonFunctionAdd();
        }
        
        

    }


    /// <summary>
    /// Clicks that arrive before mainMenueHandle is set hit a null reference. Component.SendMessage
    /// calls the named method on every MonoBehaviour of the handle's GameObject, and with default
    /// options it logs an error when none has that method.
    /// </summary>
    void OnClick(GameObject sender)
    {
        print("OnClick");

        if (this.gameObject.tag == "lessonbtn")
        { //课程按钮
            mainMenueHandle.SendMessage("lessonBtn");
        }
        else if (this.gameObject.tag == "agebtn")
        {

            // Keeps the first character and whatever follows index 4, so a five-character name
            // gives one digit. Names shorter than five characters throw, and a leftover that is
            // not digits makes int.Parse throw.
            var str = this.gameObject.name.Remove(1, 4);
            int age = int.Parse(str);

            mainMenueHandle.SendMessage("ageBtn", age);
            return;
        }
        else 
        {
        
        // Untagged buttons map their object name to a handler name. Names not listed do nothing,
        // and two names share ShowToolkitPage.
        switch (this.gameObject.name)
        {
             
            case "cancelBtn":mainMenueHandle.SendMessage("cancelBtn");break; //取消退出
			case "yesBtn":mainMenueHandle.SendMessage("quitBtn");break;     //确定退出
      
            case "dinosaur": mainMenueHandle.SendMessage("dinosaurBtn"); break;     //恐龙

			case "moreInfoBtn":mainMenueHandle.SendMessage("MoreInfoBtn");break;      //点击恐龙更多

            case "courseBtn": mainMenueHandle.SendMessage("courseBtn"); break; 

            case "watchBtn": mainMenueHandle.SendMessage("watchBtn"); break; 

            case "foundBtn": mainMenueHandle.SendMessage("foundBtn"); break; 

            case "creatBtn": mainMenueHandle.SendMessage("creatBtn"); break;
            // outBtn and gameBtn send handler names unlike their own, so renaming a handler means
            // editing these strings too.
            case "outBtn": mainMenueHandle.SendMessage("MovieOutBackToLessonPageBtn"); break;
            case "gameBtn": mainMenueHandle.SendMessage("MovieOutToGameBtn"); break;
           
                //登录页面
            case "GetVercode": mainMenueHandle.SendMessage("GetVercodeBtn");break;
            case "login_Yes":mainMenueHandle.SendMessage("Login_Yes"); break;
			case "login_Cancel":mainMenueHandle.SendMessage("Login_Cancel"); break;
			case "SucessContinue":mainMenueHandle.SendMessage("Login_Continue"); break;
			//买课
			case "btn_BuyCourses":mainMenueHandle.SendMessage("BuyCourses"); break;
			case "ActiveBtn":mainMenueHandle.SendMessage("ActiveBtn"); break;


			//号外批量生成升降
			case "btn_lift":mainMenueHandle.SendMessage("BuyBigLiftInApp"); break;

			//订单
			case "fillOrder_CreateOrder":mainMenueHandle.SendMessage("fillOrder_CreateOrderBtn"); break;
			case "fillOrder_Cancle":mainMenueHandle.SendMessage("fillOrder_CancleBtn"); break;
			case "OrderInfo_Pay":mainMenueHandle.SendMessage("OrderInfo_PayBtn"); break;
			case "OrderInfo_Cancle":mainMenueHandle.SendMessage("OrderInfo_CancleBtn"); break;

			case "toolkitBtn":mainMenueHandle.SendMessage("ShowToolkitPage"); break;
			case "materialBtn":mainMenueHandle.SendMessage("ShowToolkitPage"); break;
			case "CourseTipBtn":mainMenueHandle.SendMessage("HideCourseTip"); break;
			case "showHelpBtn":mainMenueHandle.SendMessage("ShowHelpTip"); break;
			case "hideHelpBtn":mainMenueHandle.SendMessage("HideHelpTip"); break;
			case "wacthAgainBtn":mainMenueHandle.SendMessage("wacthAgainBtn"); break;
			case "eventBtn":mainMenueHandle.SendMessage("eventBtn"); break;
			case "personalCenterBtn":mainMenueHandle.SendMessage("PersonalCenterBtn"); break;

                default: break;
        }
        }
    }

    void ButtonFunctionAdd()
    {
        
    }


}

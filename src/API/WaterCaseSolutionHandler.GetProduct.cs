/*
 * Builds a water-treatment product recommendation from a posted JSON list of device groups and a
 * set of "1"/"0" option flags. The groups are summed per equipment code "01", "02" and "03", and
 * each total selects mall materials of a matching UsedType whose yield range fits it. Option
 * flags, for either the main unit or the CS-prefixed storage-tank variant, add fixed accessory
 * lists by UsedType. Picture and introduction paths in every list are rewritten with the
 * configured ProductImg prefix, and then all seven lists are sent back as one JSON object.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WaterCaseSolutionHandler : BaseHandler
    {

        /// <summary>
        /// Reads everything from the request, runs one material query per selected group or option,
        /// and answers through APIUtility; any exception thrown along the way becomes a 501 reply
        /// in the catch at the end.
        /// </summary>
        protected void GetProduct(HttpContext context) //水处理方案，获取材料
        {
            try
            {
                string DeviceList = context.Request["DeviceList"];
                // DeviceList is expected to be a JSON array of groups, each with a value (the
                // equipment code) and a list of entries carrying a numeric code; a missing or
                // malformed value fails here or in the loop and is reported by the catch.
                dynamic DeviceLists = Newtonsoft.Json.JsonConvert.DeserializeObject(DeviceList);
                string IsQianDaoGX = context.Request["IsQianDaoGX"]; 
                string IsZiWaiXian = context.Request["IsZiWaiXian"];
                string IsGXJ = context.Request["IsGXJ"];



                // Only the exact string "1" counts as true; "0", any other text, or an absent
                // parameter all give false.
                bool IsQianDaoGxBool = (IsQianDaoGX == "1") ? true:false;//是否是前倒个性
                bool IsZiWaiXianBool = (IsZiWaiXian == "1") ? true : false;//自外线需求
                bool IsGXJBool = (IsGXJ == "1") ? true : false;//是否需要改性



                // The CS-prefixed flags are a second set for the storage tank; they are ORed with
                // the matching main flags below, so either set alone switches an accessory module
                // on. CSIsYL has no main counterpart.
                string CSIsQianDaoGX = context.Request["CSIsQianDaoGX"];//储水桶  是否是前倒个性
                string CSIsZiWaiXian = context.Request["CSIsZiWaiXian"];//储水桶 自外线需求
                string CSIsGXJ = context.Request["CSIsGXJ"];//储水桶  是否需要改性
                string CSIsYL = context.Request["CSIsYL"]; //储水桶需求元哟费用
                bool CSIsQianDaoGxBool = (CSIsQianDaoGX == "1") ? true : false;//是否是前倒个性
                bool CSIsZiWaiXianBool = (CSIsZiWaiXian == "1") ? true : false;//自外线需求
                bool CSIsGXJBool = (CSIsGXJ == "1") ? true : false;//是否需要改性
                bool CSIsYLBool = (CSIsYL == "1") ? true : false;//储水桶需求元哟费用


                // The Is*equipment strings stay empty unless a group with that code is seen, and
                // the equipment queries run only when they were set.
                string EquipmentType = "";//设备类型
                string IsAHequipment = "";//是否为净水设备
                int AHTotal = 0;//设备总和 更换
                string IsWLequipment = "";//是否为纯水设备
                int WLtotal = 0;
                string IsHGequipment = "";//是否为软水设备
                int HGTotal = 0;


                // For example, [{"value":"01","list":[{"code":"2"},{"code":"3"}]}] gives AHTotal =
                // 5 and IsAHequipment = "01", while WLtotal and HGTotal stay 0 and their queries
                // are skipped.
                foreach (var v in DeviceLists)
                {
                    int DeviceCount = 0;//一个设备总和
                    EquipmentType = v.value;
                    foreach (var s in v.list)
                    {
                        string nameL = s.name;
                        string valueL = s.value;
                        string codeL = s.code;
                        string TextL = s.text;
                        // Empty or null codes add nothing; a non-numeric code makes int.Parse
                        // throw, which ends the request in the catch.
                        if (!string.IsNullOrEmpty(codeL))
                        {
                            DeviceCount += int.Parse(codeL);
                        }
                    }
                    // Codes other than "01", "02" and "03" are summed and then dropped. If the
                    // same code appears in two groups, the later group's total replaces the
                    // earlier one instead of adding to it.
                    if (!string.IsNullOrEmpty(EquipmentType))
                    {
                        if (EquipmentType == "01")
                        {
                            AHTotal = DeviceCount;
                            IsAHequipment = EquipmentType;
                        }
                        if (EquipmentType == "02")
                        {
                            WLtotal = DeviceCount;
                            IsWLequipment = EquipmentType;
                        }
                        if (EquipmentType == "03")
                        {
                            HGTotal = DeviceCount;
                            IsHGequipment = EquipmentType;
                        }
                    }
                }
                // Lists for modules that are not selected stay empty, so their Equit arrays are
                // still present in the response, just with no items.
                List<object> lists = new List<object>();
                List<object> WLlists = new List<object>();
                List<object> HGlists = new List<object>();
                List<object> ylbjlists = new List<object>();
                List<object> zjbjlists = new List<object>();
                List<object> autobjlists = new List<object>();
                List<object> ZJlists = new List<object>();

                if (IsAHequipment == "01") //净水设备
                {
                    ParamQuery queryList = new ParamQuery();
                    // Keeps mall-enabled materials of this UsedType whose MinWaterYield is at most
                    // the group total; the MaxWaterYield condition uses Cp.GreaterEqualAnd0 with
                    // the same total. With AHTotal = 5, a material with MinWaterYield 3 passes the
                    // first condition and one with 6 does not.
                    queryList.Select("MaterialCode,MaterialName,Model,Pic,SalePrice,Introduce,MinWaterYield,MaxWaterYield").From("sms_material")
                    .AndWhere("IsMallUsed", true)
                    .AndWhere("UsedType", "2031040650")
                    .AndWhere("MinWaterYield", AHTotal, Cp.LessEqual)
                    .AndWhere("MaxWaterYield", AHTotal, Cp.GreaterEqualAnd0);

                    lists = new sms_materialService().GetDynamicList(queryList);
                    if (lists != null)
                    {
                        // The assignments below write into the list items themselves, so the
                        // rewritten paths are what get serialized at the end.
                        foreach (dynamic v in lists)
                        {
                            if(!string.IsNullOrEmpty(v.Pic))
                            {
                                // String.Replace is case-sensitive: Pic is matched on "/Upload"
                                // and Introduce below on "/upload", so a path in the other casing
                                // is left unchanged.
                                v.Pic = v.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                            if (!string.IsNullOrEmpty(v.Introduce))
                            {
                                v.Introduce = v.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                        }

                    }
                    else
                    {
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(""), "净水设备产品出水量不符合，请重新选择！", context);
                    }
                }

                // Same selection as the "01" block, using WLtotal and its own UsedType.
                if (IsWLequipment == "02")//纯水设备
                {
                    ParamQuery queryList = new ParamQuery();
                    queryList.Select("MaterialCode,MaterialName,Model,Pic,SalePrice,Introduce,MinWaterYield,MaxWaterYield").From("sms_material")
                   .AndWhere("IsMallUsed", true)
                   .AndWhere("MinWaterYield", WLtotal, Cp.LessEqual)
                   .AndWhere("MaxWaterYield", WLtotal, Cp.GreaterEqualAnd0).AndWhere("UsedType", "2031040649");

                    WLlists = new sms_materialService().GetDynamicList(queryList);
                    if (WLlists != null)
                    {
                        foreach (dynamic v in WLlists)
                        {
                            if (!string.IsNullOrEmpty(v.Pic))
                            {
                                v.Pic = v.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                            if (!string.IsNullOrEmpty(v.Introduce))
                            {
                                v.Introduce = v.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                        }
                    }
                    else
                    {
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(""), "纯水设备产品出水量不符合，请重新选择！", context);
                    }
                }
                
                // Same selection again for code "03", using HGTotal.
                if (IsHGequipment == "03")//软水设备
                {
                    ParamQuery queryList = new ParamQuery();
                    queryList.Select("MaterialCode,MaterialName,Model,Pic,SalePrice,Introduce,MinWaterYield,MaxWaterYield").From("sms_material")
                   .AndWhere("IsMallUsed", true)
                   .AndWhere("MinWaterYield", HGTotal, Cp.LessEqual)
                   .AndWhere("MaxWaterYield", HGTotal, Cp.GreaterEqualAnd0).AndWhere("UsedType", "2031040653");


                    HGlists = new sms_materialService().GetDynamicList(queryList);
                    if (HGlists != null)
                    {
                        foreach (dynamic v in HGlists)
                        {
                            if (!string.IsNullOrEmpty(v.Pic))
                            {
                                v.Pic = v.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                            if (!string.IsNullOrEmpty(v.Introduce))
                            {
                                v.Introduce = v.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                        }
                    }
                    else
                    {
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(""), "软水设备产品出水量不符合，请重新选择！", context);
                    }
                }


               

                // Accessory queries have no yield or device-total condition, only IsMallUsed and
                // UsedType, so the group totals play no part in them.
                if (IsQianDaoGxBool || CSIsQianDaoGxBool)//前倒个性模块
                {
                    ParamQuery queryList = new ParamQuery();
                    queryList.Select("MaterialCode,MaterialName,Model,SalePrice,Pic,Introduce,MinWaterYield,MaxWaterYield").From("sms_material")
                    .AndWhere("IsMallUsed", true)
                    .AndWhere("UsedType", "2031040640");

                    ylbjlists = new sms_materialService().GetDynamicList(queryList);
                    if (ylbjlists != null)
                    {
                        foreach (dynamic v in ylbjlists)
                        {
                            if (!string.IsNullOrEmpty(v.Pic))
                            {
                                v.Pic = v.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                            if (!string.IsNullOrEmpty(v.Introduce))
                            {
                                v.Introduce = v.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                        }
                    }

                }
                // Selected when either IsZiWaiXian or CSIsZiWaiXian is "1".
                if (IsZiWaiXianBool || CSIsZiWaiXianBool)//自外线模块
                {
                    ParamQuery queryList = new ParamQuery();
                    queryList.Select("MaterialCode,MaterialName,Model,SalePrice,Pic,Introduce,MinWaterYield,MaxWaterYield").From("sms_material")
                    .AndWhere("IsMallUsed", true)
                    .AndWhere("UsedType", "2031040637");

                    zjbjlists = new sms_materialService().GetDynamicList(queryList);
                    if (zjbjlists != null)
                    {
                        foreach (dynamic v in zjbjlists)
                        {
                            if (!string.IsNullOrEmpty(v.Pic))
                            {
                                v.Pic = v.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                            if (!string.IsNullOrEmpty(v.Introduce))
                            {
                                v.Introduce = v.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                        }
                    }

                }
                // Selected when either IsGXJ or CSIsGXJ is "1".
                if (IsGXJBool || CSIsGXJBool)//改性机模块
                {
                    ParamQuery queryList = new ParamQuery();
                    queryList.Select("MaterialCode,MaterialName,Model,SalePrice,Pic,Introduce,MinWaterYield,MaxWaterYield").From("sms_material")
                   .AndWhere("IsMallUsed", true)
                  .AndWhere("UsedType", "2031040722");

                    autobjlists = new sms_materialService().GetDynamicList(queryList);
                    if (autobjlists != null)
                    {
                        foreach (dynamic v in autobjlists)
                        {
                            if (!string.IsNullOrEmpty(v.Pic))
                            {
                                v.Pic = v.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                            if (!string.IsNullOrEmpty(v.Introduce))
                            {
                                v.Introduce = v.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                        }
                    }
                }
                // This module depends on the storage-tank flag alone.
                if (CSIsYLBool)//储水桶元哟模块
                {
                    ParamQuery queryList = new ParamQuery();
                    queryList.Select("MaterialCode,MaterialName,Model,SalePrice,Pic,Introduce,MinWaterYield,MaxWaterYield").From("sms_material")
                    .AndWhere("IsMallUsed", true)
                    .AndWhere("UsedType", "2031040654");

                    ZJlists = new sms_materialService().GetDynamicList(queryList);
                    if (ZJlists != null)
                    {
                        foreach (dynamic v in ZJlists)
                        {
                            if (!string.IsNullOrEmpty(v.Pic))
                            {
                                v.Pic = v.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                            if (!string.IsNullOrEmpty(v.Introduce))
                            {
                                v.Introduce = v.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                            }
                        }
                    }
                }

                // Each module is wrapped as an object with an empty Name and its list as Equit.
                var AH = new { Name = "", Equit = lists };
                var WL = new { Name = "", Equit = WLlists };
                var HG = new { Name = "", Equit = HGlists };
                var YLBJ = new { Name = "", Equit = ylbjlists };
                var ZJBJ = new { Name = "", Equit = zjbjlists };
                var AutoBJ = new { Name = "", Equit = autobjlists };
                var ZJ = new { Name = "", Equit = ZJlists };
                // The anonymous type's member names become the JSON keys, in this order: YLBJ, AH,
                // WL, HG, ZJBJ, AutoBJ, ZJ.
                var s1 = new { YLBJ, AH, WL, HG, ZJBJ, AutoBJ, ZJ };//返回模块数据

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(s1), "操作成功", context);

            }
            catch (Exception ex)
            {
                // Only the exception message is returned, with status 501.
                APIUtility.OLAjaxReturnInfo("", ex.Message, System.Net.HttpStatusCode.NotImplemented, context);
                return;
            }

        }


    }
}

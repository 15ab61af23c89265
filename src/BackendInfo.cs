/*
 * Groups one float, one string and seventeen integers as public fields of a serializable class,
 * with no methods or logic of its own.
 */
using System;
using UnityEngine;

[Serializable]
class BackendInfo{
    public float version;
    public string motd;
    public int show_motd;
    public int global_sale;
    public int insane_free;
    public int normal_size;
    public int hard_size;
    public int insane_size;
    public int top90;
    public int top80;
    public int top70;
    public int top60;
    public int top50;
    public int top40;
    public int top30;
    public int top20;
    public int top10;
    public int top5;
    public int top1;

}

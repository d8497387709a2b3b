/*
 * Serializable magic balance: a total plus separate free and paid counts, stored as given without
 * checking that they add up.
 */
using System;

[Serializable]
public class MLabMagicModel
{
    public int magicCount;
    public int freeMagicCount;
    public int paidMagicCount;

    public MLabMagicModel(int magicCount, int freeMagicCount, int paidMagicCount)
    {
        this.magicCount = magicCount;
        this.freeMagicCount = freeMagicCount;
        this.paidMagicCount = paidMagicCount;
    }
}

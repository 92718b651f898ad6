/*
 * While a car is inside this trigger volume, it uses extraGravityInBox as its extra gravity in the
 * air in place of its own; leaving the volume turns that override off.
 */
using UnityEngine;



public class GravityBBox : MonoBehaviour {



    public float extraGravityInBox = 0;



    private void Start() {


    }



    private void OnTriggerEnter(Collider other) {



        Car car = GetCar(other);


        if (car != null) {

            car.overrideExtraGravityInAir = true;

            car.newExtraGravityInAir = extraGravityInBox;

        }



    }

    private void OnTriggerExit(Collider other) {


        Car car = GetCar(other);



        if (car != null) {



            car.overrideExtraGravityInAir = false;

        }

    }



    /// <summary>
    /// Looks on the collider's own object, then only on its direct parent, so a Car component
    /// placed higher up is not found.
    /// </summary>
    private Car GetCar(Collider collider) {



        Car car = collider.GetComponent<Car>();



        if (car == null && collider.transform.parent != null) {



            car = collider.transform.parent.GetComponent<Car>();

        }



        return car;

    }

}
